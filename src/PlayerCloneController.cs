/*
 * Moves this object on the server each frame, facing the stored yaw and walking along a 2D
 * direction in that facing; UpdatePlayerYaw and UpdateDirection supply those values, and speed
 * stays zero until Init runs.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerCloneController : NetworkBehaviour
{
    private float _MOVEMENT_SPEED;
    private Vector3 _MoveDir;
    public GameObject Player;
    private float _PlayerYaw;
    private Vector2 _Direction;

    void Start()
    {

    }

    public void Init(float movementSpeed, GameObject player)
    {
        Player = player;
        _MOVEMENT_SPEED = movementSpeed;
    }

    void Update()
    {
        if (IsServer)
        {
            transform.rotation = Quaternion.Euler(0, _PlayerYaw, 0);

            Vector3 forward = transform.forward;
            Vector3 right = transform.right;
            forward.y = 0;
            right.y = 0;
            forward.Normalize();
            right.Normalize();

            // With yaw 90 and direction (0,1), forward is world +x, so the object moves along +x.
            Vector3 moveDir = forward * _Direction.y + right * _Direction.x;

            transform.position += moveDir * _MOVEMENT_SPEED * Time.deltaTime;
        }
    }

    public void UpdateDirection(Vector3 newDirection)
    {
        // The Vector2 conversion keeps x and y and drops z.
        _Direction = newDirection;
    }

    public void UpdatePlayerYaw(float newYaw)
    {
        _PlayerYaw = newYaw;
    }
}
