/*
 * Lets the host end a session with Escape: it asks the network scene manager to load MenuScene for
 * all clients, shuts networking down, then deletes the lobby.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;

public class HostLeavesLobby : NetworkBehaviour
{
    void CheckStatus(SceneEventProgressStatus status, bool isLoading = true)
    {
        // Any status other than Started means the scene load was not begun; it is only logged.
        if (status != SceneEventProgressStatus.Started)
        {
            Debug.LogWarning("Failed to load MenuScene " +
                  $"with a {nameof(SceneEventProgressStatus)}: {status}");
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(NetworkManager.Singleton && IsHost && Input.GetKeyDown(KeyCode.Escape))
        {
            var status = NetworkManager.Singleton.SceneManager.LoadScene("MenuScene", LoadSceneMode.Single);
            CheckStatus(status);


            NetworkManager.Singleton.Shutdown();
            
            LobbyManager.Instance.DeleteLobby();
        }
    }
}
