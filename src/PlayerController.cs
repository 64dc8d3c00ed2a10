/*
 * PlayerInput delivers each action as an On-message, and each handler checks the type of
 * _currentTask to route it to the pilot station, the turret or walking. Entering a station's area
 * stores it in _taskInReach, and Interact starts it. _currentTask is set only when the task raises
 * its started callback, which also switches the animation and input map. Finishing or cancelling
 * restores the Player map, and walking and yaw reach PlayerCloneController through server RPCs.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The local player's input: walking, looking, and working the task station in reach. While a task
/// runs, the player's input goes to that task.
/// </summary>
public class PlayerController : NetworkBehaviour
{
    const float MOVEMENT_SPEED = 5.0f;
    const string PLAYER_ACTION_MAP = "Player";

    [SerializeField] private GameObject _handBone;

    private PlayerCloneController _playerCloneController;
    private TaskBase _taskInReach;
    private TaskBase _currentTask;
    private Vector2 _turretRotationAngles;

    private void Awake()
    {
        _playerCloneController = GetComponent<PlayerCloneController>();
    }

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            // Only the server sets the clone controller's speed and object.
            _playerCloneController.Init(MOVEMENT_SPEED, gameObject);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // An activation area is a child of its task station.
        TaskBase task = other.GetComponentInParent<TaskBase>();
        if (task != null)
        {
            // This overwrites any earlier station, so the last area entered is the one Interact
            // starts.
            _taskInReach = task;
        }
    }

    private void OnMove(InputValue value)
    {
        if (_currentTask is PilotStation pilotStation)
        {
            pilotStation.Move(value);
            return;
        }
        // With no task running, the move vector goes to the server, which updates the clone
        // controller's direction.
        UpdateDirectionServerRpc(value.Get<Vector2>());
    }

    private void OnLook(InputValue value)
    {
        if (_currentTask is PilotStation pilotStation)
        {
            pilotStation.Look(value);
        }
        else if (_currentTask is TurretTask turretTask)
        {
            Vector2 lookDelta = value.Get<Vector2>();
            // The angles add up over calls: deltas (2, 1) then (3, -1) leave (5, 0), which are
            // passed with the latest delta.
            _turretRotationAngles += lookDelta;
            turretTask.TurretRotation(lookDelta, _turretRotationAngles);
        }
    }

    private void OnInteract()
    {
        // Interact during a task finishes that task instead of starting another.
        if (_currentTask != null)
        {
            _currentTask.FinishTask();
        }
        else if (_taskInReach != null)
        {
            StartTask(_taskInReach);
        }
    }

    private void OnCancel()
    {
        if (_currentTask != null)
        {
            _currentTask.CancelTask();
        }
    }

    private void OnShoot(InputValue value)
    {
        if (_currentTask is TurretTask turretTask)
        {
            turretTask.TurretShooting(value);
        }
    }

    private void OnSwitchAmmo()
    {
        if (_currentTask is TurretTask turretTask)
        {
            turretTask.SwitchAmmoServerRpc();
        }
    }

    private void StartTask(TaskBase task)
    {
        // Clearing it means that after this task ends, Interact does nothing until a station area
        // is entered again.
        _taskInReach = null;
        if (task is AmmoPickupTask ammoPickupTask)
        {
            ammoPickupTask.bone = _handBone;
        }
        else if (task is TurretTask turretTask)
        {
            turretTask.SetPlayerPosition(gameObject);
        }

        // The task clears its callbacks when it ends, so they are added for each run.
        task.OnClientTaskStarted += () => OnTaskStarted(task);
        task.OnClientTaskFinished += OnTaskEnded;
        task.OnClientTaskCancelled += OnTaskEnded;
        // Until the started callback fires, _currentTask stays null, so input still walks the
        // player.
        task.StartTask();
    }

    private void OnTaskStarted(TaskBase task)
    {
        _currentTask = task;
        GetComponent<Animator>().SetTrigger(task.AnimationTriggerName);
        // The task names the action map, so its own actions reach the handlers above.
        GetComponent<PlayerInput>().SwitchCurrentActionMap(task.InputActionMapName);
    }

    private void OnTaskEnded()
    {
        _currentTask = null;
        GetComponent<PlayerInput>().SwitchCurrentActionMap(PLAYER_ACTION_MAP);
    }

    [ServerRpc]
    public void SendLookAnglesServerRpc(float yaw)
    {
        _playerCloneController.UpdatePlayerYaw(yaw);
    }

    [ServerRpc]
    private void UpdateDirectionServerRpc(Vector2 direction)
    {
        _playerCloneController.UpdateDirection(direction);
    }
}
