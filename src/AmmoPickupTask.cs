/*
 * Makes this ammo object follow an assigned bone while its task runs. StartTask enables the
 * component and turns gravity off. Each frame on the server, Update copies the bone's position and
 * the yaw of the bone's parent. CancelTask turns gravity back on and clears the bone.
 */
using Unity.Netcode;
using UnityEngine;

public class AmmoPickupTask : TaskBase
{
    public override string AnimationTriggerName => "TaskTrigger";

    public override string InputActionMapName => "Task";

    public GameObject bone;

    public override void StartTask()
    {
        base.StartTask();
        // Update runs only while the component is enabled, so following starts here and stops in
        // CancelTask.
        enabled = true;
        gameObject.GetComponent<Rigidbody>().useGravity = false;
    }

    public override void CancelTask()
    {
        base.CancelTask();
        enabled = false;
        gameObject.GetComponent<Rigidbody>().useGravity = true;
        bone = null;
    }

    private void Update()
    {
        if (IsServer)
        {
            // The bone must be assigned while enabled, because it is read without a check.
            transform.position = bone.transform.position;
            Vector3 boneParentRotation = bone.transform.parent.rotation.eulerAngles;
            // Only yaw is kept, offset by 90 degrees: a parent yaw of 30 gives 120.
            transform.rotation = Quaternion.Euler(0, boneParentRotation.y + 90, 0);
        }
    }
}
