using UnityEngine.InputSystem;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Handles the player interactions with the spaceship simulation
/// </summary>
public class PilotStation : TaskBase
{
    /// <summary>
    /// Only the server writes this, through MoveServerRpc.
    /// </summary>
    public NetworkVariable<Vector3> nDirection = new NetworkVariable<Vector3>(); // Required for movement
    private const float _THRUST_FORCE = 400; // Multiplied by input axes on update
    private const float _GYRO_FORCE = 10; // Probably unused at the moment
    private const float _DAMPER_FORCE = 100;
    private Vector2 _lookAngles; // Required for look controls
    private Vector3 _direction;
    // VVV Must be set in the DevSim script
    private Rigidbody _Body; // Ship rigidbody
    private bool _IsDampersOn = false;

    public NetworkVariable<Vector2> nLookAngles = new NetworkVariable<Vector2>(); // Required to sync looks for movement

    public override string AnimationTriggerName => "TaskTrigger";
    public override string InputActionMapName => "Ship";


    // Called on local player when starting the task
    public override void StartTask()
    {
        base.StartTask();
    }

    // Called by the host when the spawnables are being spawned
    public void init(Rigidbody body)
    {
        if (IsServer)
        {
            // Only the server keeps the body. On clients it stays null, and Update reads it only
            // on the server.
            _Body = body;
        }
    }

    // Called localy when finishing the task
    public override void FinishTask()
    {
        base.FinishTask();
    }

    // Applies Input forces
    void Update()
    {
        if (IsServer)
        {
            // Drag is raised only while dampers are on and there is no input. This method never
            // lowers it again.
            if (_IsDampersOn && nDirection.Value == new Vector3(0,0,0))
            {
                _Body.drag = _DAMPER_FORCE;
            }
            // Acceleration mode ignores mass. A full axis at 60 fps gives 400 × 0.0167 ≈ 6.7 per
            // frame.
            _Body.AddForce(nDirection.Value * _THRUST_FORCE * Time.deltaTime, ForceMode.Acceleration);
        }
    }

    /////////////////////////////////////////////////////
    // Input Handling - Everything past this point is just used to take player with player's controls and sync the sim with the input
    /////////////////////////////////////////////////////

    public void Move(InputValue inputValue)
    {
        // Any client may steer, because the RPC does not require ownership.
        MoveServerRpc(inputValue.Get<Vector3>());
    }

    public void Look(InputValue inputValue)
    {
        // Look input stays local. LookServerRpc, which requires ownership, is what syncs it.
        _lookAngles = inputValue.Get<Vector2>();
    }

    [ServerRpc(RequireOwnership = false)]
    public void MoveServerRpc(Vector3 newDirection)
    {
        nDirection.Value = newDirection;
    }

    [ServerRpc]
    public void LookServerRpc(Vector2 newLookAngles)
    {
        nLookAngles.Value = newLookAngles;
    }


}
