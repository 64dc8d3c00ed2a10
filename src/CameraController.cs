/*
 * Adds up look input into yaw and pitch, rotates this camera by pitch alone, and sends the yaw to
 * the player controller's server RPC.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraController : MonoBehaviour
{
    const float _MAX_CAMERA_PITCH = 45.0f;

    private Vector2 _lookAngles;

    public PlayerController playerController;

    void Start()
    {
        _lookAngles = new Vector2();
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnLook(InputValue value)
    {
        _lookAngles += value.Get<Vector2>();

        // Pitch is held within ±45 degrees while yaw is left unbounded; an accumulated 50 becomes
        // 45.
        _lookAngles.y = Mathf.Clamp(_lookAngles.y, -_MAX_CAMERA_PITCH, _MAX_CAMERA_PITCH);

        // Pitch is negated so that upward input tilts the camera up.
        transform.localRotation = Quaternion.Euler(-_lookAngles.y, 0, 0);

        playerController.SendLookAnglesServerRpc(_lookAngles.x);
    }
}
