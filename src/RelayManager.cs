/*
 * CreateRelay reserves a relay for the other players and gets its join code. It then starts the
 * host and loads LobbyScene through the network scene manager before returning the code. JoinRelay
 * joins by code and starts a client; if the relay service throws, the error is only logged and no
 * client starts. Instance holds the most recently awakened manager.
 */
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RelayManager : MonoBehaviour
{
    public static RelayManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public async Task<string> CreateRelay()
    {
        // The host takes one of the lobby's places, so the relay is made for the others.
        Allocation allocation = await RelayService.Instance.CreateAllocationAsync(LobbyManager.MAX_PLAYERS - 1);
        string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

        NetworkManager.Singleton.StartHost();
        NetworkManager.Singleton.SceneManager.LoadScene("LobbyScene", LoadSceneMode.Single);
        return joinCode;
    }

    public async void JoinRelay(string joinCode)
    {
        try
        {
            await RelayService.Instance.JoinAllocationAsync(joinCode);
            NetworkManager.Singleton.StartClient();
        }
        catch (RelayServiceException exp)
        {
            Debug.Log(exp);
        }
    }
}
