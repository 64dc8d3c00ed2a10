/*
 * Runs a turret task. Aim input yaws the turret and pitches both barrels locally, and a server RPC
 * applies the same rotation on the server. A server-written network flag picks single or multiple
 * shot and is flipped through a server RPC. Fire input toggles the matching particle object
 * locally at once, then relays its state through a server RPC to a client RPC that sets it on all
 * clients.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

public class TurretTask : TaskBase
{
    [SerializeField] GameObject _turretRotation;
    [SerializeField] GameObject _leftBarrel;
    [SerializeField] GameObject _rightBarrel;
    [SerializeField] GameObject _particlesSingleShot;
    [SerializeField] GameObject _particlesMultipleShot;
    [SerializeField] GameObject _shootingCamera;
    GameObject player;

    /// <summary>
    /// Only the server may write this flag, so clients switch ammo through SwitchAmmoServerRpc. A
    /// false value means multiple-shot mode.
    /// </summary>
    NetworkVariable<bool> _nIsSingleShot = new(false);

    public override string AnimationTriggerName => "TaskTrigger";
    public override string InputActionMapName => "Turret";

    private void Start()
    {
        // Only the server writes the starting value, so every task starts in multiple-shot mode.
        if (IsServer) _nIsSingleShot.Value = false;
    }

    public void SetPlayerPosition(GameObject playerObject)
    {
        // The player who starts the task is placed. Assigning constraints
        // replaces every earlier flag, so only Y position stays frozen.
        player = playerObject;
        player.transform.position = _shootingCamera.transform.position;
        player.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionY;
    }

    public void TurretRotation(Vector2 inputValue, Vector2 turretRotationAngles)
    {
        // Rotate is relative, so input.x adds to the current yaw each call; on the server the RPC
        // below turns it once. Barrel pitch is absolute, set from the angle given.
        if (!IsServer) _turretRotation.transform.Rotate(0,0,inputValue.x);
        _leftBarrel.transform.localRotation = Quaternion.Euler(-turretRotationAngles.y, 0, 0);
        _rightBarrel.transform.localRotation = Quaternion.Euler(-turretRotationAngles.y, 0, 0);

        TurretRotationServerRpc(inputValue, turretRotationAngles);
    }

    /// <summary>
    /// RequireOwnership is false, so any client can call this even though it does not own the
    /// turret.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void TurretRotationServerRpc(Vector2 inputValue, Vector2 turretRotationAngles)
    {
        _turretRotation.transform.Rotate(0, 0, inputValue.x);
        _leftBarrel.transform.localRotation = Quaternion.Euler(-turretRotationAngles.y, 0, 0);
        _rightBarrel.transform.localRotation = Quaternion.Euler(-turretRotationAngles.y, 0, 0);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SwitchAmmoServerRpc()
    {
        // The flipped value then replicates to clients, whose next TurretShooting call reads it.
        _nIsSingleShot.Value = !_nIsSingleShot.Value;
        Debug.Log(_nIsSingleShot.Value ? "Single Shot" : "Multiple Shot");
    }

    [ClientRpc]
    void SingleShotClientRpc(bool isActive)
    {
        _particlesSingleShot.SetActive(isActive);
    }

    [ClientRpc]
    void MultipleShotClientRpc(bool isActive)
    {
        _particlesMultipleShot.SetActive(isActive);
    }

    /// <summary>
    /// The calling client has already set its particles, so this relay keeps the other clients in
    /// step.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void SingleShotServerRpc(bool isActive)
    {
        SingleShotClientRpc(isActive);
    }

    [ServerRpc(RequireOwnership = false)]
    void MultipleShotServerRpc(bool isActive)
    {
        MultipleShotClientRpc(isActive);
    }

    public void TurretShooting(InputValue inputValue)
    {
        // Each block turns its effect off unless fire is pressed in its own mode. A press with
        // multiple shot gives single off and multiple on, and a release turns both off.
        if (inputValue.isPressed && _nIsSingleShot.Value)
        {
            if (IsClient)
            {
                _particlesSingleShot.SetActive(true);
                SingleShotServerRpc(true);
            }
        }
        else if(IsClient)
        {
            _particlesSingleShot.SetActive(false);
            SingleShotServerRpc(false);
        }

        if (inputValue.isPressed && !_nIsSingleShot.Value)
        {
            if (IsClient)
            {
                _particlesMultipleShot.SetActive(true);
                MultipleShotServerRpc(true);
            }
        }
        else if(IsClient)
        {
            _particlesMultipleShot.SetActive(false);
            MultipleShotServerRpc(false);
        }
    }
}
