/*
 * Each Hit takes one from networked health starting at 100, but only on the server; calls on
 * clients change nothing.
 */
using Unity.Netcode;
using UnityEngine;

public class ShipHealth : NetworkBehaviour
{
    const int MAX_HEALTH = 100;

    NetworkVariable<int> _nHealth = new(MAX_HEALTH);

    public void Hit()
    {
        if (!IsServer) return;

        _nHealth.Value -= 1;
        Debug.Log($"{gameObject.name} was hit, health left: {_nHealth.Value}");
    }
}
