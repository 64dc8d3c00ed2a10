/*
 * Only on the server, pushes any player entering this trigger 5 units backward along its own
 * facing.
 */
using Unity.Netcode;
using UnityEngine;

public class Steam : NetworkBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent<PlayerController>(out _) && IsServer)
        {
            other.transform.Translate(-other.transform.forward * 5, Space.World);
        }
    }
}
