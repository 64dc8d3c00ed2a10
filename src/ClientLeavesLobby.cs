/*
 * Lets a non-host client leave with Escape: it leaves the lobby, asks the server to disconnect it,
 * and loads the menu scene when the disconnect callback fires.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClientLeavesLobby : NetworkBehaviour
{
    private void Start()
    {
        // Subscribing in Start means that the scene switch also runs for disconnects the server
        // starts.
        NetworkManager.Singleton.OnClientDisconnectCallback += SwitchSceneOnDisconnect;
    }

    [ServerRpc(RequireOwnership = false)]
    private void DisonnectServerRpc(ulong clientID, ServerRpcParams serverRpcParams = default)
    {
        // A sender may disconnect only itself: an RPC naming another client ID is ignored.
        if (serverRpcParams.Receive.SenderClientId != clientID)
        {
            return;
        }

        NetworkManager.DisconnectClient(clientID);
    }

    void Update()
    {
        // The host is excluded, since it runs the server that the RPC needs.
        if ((IsClient && !IsHost) && Input.GetKeyDown(KeyCode.Escape))
        {
            LobbyManager.Instance.LeaveLobby();
            DisonnectServerRpc(NetworkManager.Singleton.LocalClientId);
        }
    }

    void SwitchSceneOnDisconnect(ulong clientId)
    {
        // On the host this callback fires for other clients' disconnects too, so only pure clients
        // change scene.
        if (IsClient && !IsHost)
        {
            SceneManager.LoadScene("MenuScene");
            Debug.Log("Client with Id: " + clientId.ToString() + " switched Scene");
        }
    }
}
