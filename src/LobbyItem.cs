/*
 * One clickable row in the lobby list: UpdateLobbyInfo stores a lobby and shows its name and fill,
 * and a click joins that stored lobby.
 */
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;

public class LobbyItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _lobbyNameText;
    [SerializeField]
    private TextMeshProUGUI _playerCountText;

    private Lobby _lobby;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(SwitchToLobbyScene);
    }

    private void SwitchToLobbyScene()
    {
        if (NetworkManager.Singleton == null)
        {
            // Makes sure a NetworkManager exists before joining by spawning the prefab from
            // Resources.
            Instantiate(Resources.Load("NetworkManager") as GameObject);
        }
        LobbyManager.Instance.JoinLobby(_lobby);
    }

    public void UpdateLobbyInfo(Lobby lobby)
    {
        _lobby = lobby;

        _lobbyNameText.text = lobby.Name;
        // Shows, for example, "2/4" for two players in a four-slot lobby.
        _playerCountText.text = lobby.Players.Count.ToString() + '/' + lobby.MaxPlayers.ToString();
    }

    private void OnDestroy()
    {
        GetComponent<Button>().onClick.RemoveListener(SwitchToLobbyScene);
    }

}
