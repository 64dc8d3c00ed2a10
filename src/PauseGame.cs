using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Controls the pause menu for the game. Enables and disables the UI and switches to the corresponding lower scene
/// </summary>

public class PauseGame : NetworkBehaviour
{
    [SerializeField]
    private Canvas _canvas; // main menu UI canvas reference
    [SerializeField]
    private Button _mainMenuButton; // reference to menu button
    [SerializeField]
    private Button _lobbyButton; // reference to lobby button

    /// <summary>
    /// Sets up the button listeners for the lobby and menu buttons
    /// </summary>
    private void Start()
    {
        // Removing first means each handler is registered once, so a click never fires it twice.
        _lobbyButton.onClick.RemoveListener(OnPressLobbyButton);
        _mainMenuButton.onClick.RemoveListener(OnPressMenuButton);
        _lobbyButton.onClick.AddListener(OnPressLobbyButton);
        _mainMenuButton.onClick.AddListener(OnPressMenuButton);
    }

    /// <summary>
    /// Uses a server RPC to switch all clients to the lobby
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void SwitchToLobbyServerRpc()
    {
        // The networked scene manager runs on the server and takes every connected client to the
        // lobby with it.
        NetworkManager.SceneManager.LoadScene("LobbyScene", LoadSceneMode.Single);
    }

    /// <summary>
    /// Called on pressing the lobby button and calls a server RPC
    /// </summary>
    private void OnPressLobbyButton()
    {
        SwitchToLobbyServerRpc();

    }

    /// <summary>
    /// If host, deletes the lobby, then quits to menu
    /// </summary>
    private void SwitchToMenu()
    {

        if (IsServer == true)
        {
            // The networked load runs before Shutdown, so connected clients are sent to the menu
            // too.
            NetworkManager.Singleton.SceneManager.LoadScene("MenuScene", LoadSceneMode.Single);
            NetworkManager.Singleton.Shutdown();
            LobbyManager.Instance.DeleteLobby();
        }
        // Netcode shuts down at the end of the frame, so a host is still a client here.
        else if (IsClient==true)
        {
            LobbyManager.Instance.LeaveLobby();
            // This RPC requires ownership, so only the owner may send it.
            if (IsOwner)
            {
                SwitchToMenuServerRpc();
            }
            // Any client may send this and passes its own id, so the server drops just that
            // client.
            DisonnectServerRpc(NetworkManager.Singleton.LocalClientId);
        }
    }

    /// <summary>
    /// Gracially disconnects the client
    /// </summary>
    /// <param name="clientID"> ID of client to be disconnected</param>
    [ServerRpc(RequireOwnership = false)]
    private void DisonnectServerRpc(ulong clientID)
    {
        NetworkManager.DisconnectClient(clientID);
    }

    /// <summary>
    /// Switches to the menu scene from the server
    /// </summary>
    [ServerRpc]
    private void SwitchToMenuServerRpc()
    {
        // This is a plain local scene load on the server, not a networked one.
        UnityEngine.SceneManagement.SceneManager.LoadScene("MenuScene", LoadSceneMode.Single);
    }

    /// <summary>
    /// Called when main menu button is pressed and switches to menu
    /// </summary>
    private void OnPressMenuButton()
    {
        SwitchToMenu();
    }

    /// <summary>
    /// Checks if escape is hit and shows the pause menu canvas if so on the client
    /// </summary>
    private void Update()
    {
        // This only shows the canvas. Nothing here hides it or pauses the simulation.
        if (IsClient)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                _canvas.gameObject.SetActive(true);
            }
        }
    }
}
