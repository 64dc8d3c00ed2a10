using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Hands the ship's simulation to the stations when the host spawns them.
/// </summary>
public class DevSim : NetworkBehaviour
{
    [SerializeField] private Rigidbody _shipBody;
    [SerializeField] private PilotStation _pilotStation;

    public override void OnNetworkSpawn()
    {
        // init keeps the body on the server only.
        _pilotStation.init(_shipBody);
    }
}
