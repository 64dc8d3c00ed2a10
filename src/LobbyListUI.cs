/*
 * Displays lobbies published by LobbyManager: it listens for OnLobbyListChanged, rebuilds one
 * LobbyItem clone per lobby from a hidden template under the container, and asks for a fresh query
 * when the refresh button is pressed.
 */
using System.Collections.Generic;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

public class LobbyListUI : MonoBehaviour
{
    [SerializeField]
    private Transform _lobbyItemTemplate;
    [SerializeField]
    private Transform _lobbyItemContainer;
    [SerializeField]
    private Button _refreshButton;

    private void Start()
    {
        _refreshButton.onClick.AddListener(OnPressRefreshButton);
        // The template stays inactive so it never shows as a row itself; each clone is activated
        // below.
        _lobbyItemTemplate.gameObject.SetActive(false);

        transform.gameObject.SetActive(false);
        LobbyManager.Instance.OnLobbyListChanged += LobbyManager_OnLobbyListChanged;
    }

    private void LobbyManager_OnLobbyListChanged(object sender, LobbyManager.LobbyListData e)
    {
        UpdateLobbyList(e.LobbyList);
    }

    private void UpdateLobbyList(List<Lobby> lobbyList)
    {
        // A null list leaves the current rows as they are.
        if (lobbyList is not null)
        {
            foreach (Transform child in _lobbyItemContainer)
            {
                // The template lives in the same container, so it is skipped to keep it for later
                // clones.
                if (child == _lobbyItemTemplate)
                    continue;
                Destroy(child.gameObject);
            }

            foreach (Lobby lobby in lobbyList)
            {
                Transform lobbyItemTransform = Instantiate(_lobbyItemTemplate, _lobbyItemContainer);
                lobbyItemTransform.gameObject.SetActive(true);
                lobbyItemTransform.GetComponent<LobbyItem>().UpdateLobbyInfo(lobby);
            }
        }
    }

    private void OnPressRefreshButton()
    {
        LobbyManager.Instance.RefreshLobbyList();
    }

    private void OnDestroy()
    {
        LobbyManager.Instance.OnLobbyListChanged -= LobbyManager_OnLobbyListChanged;
        _refreshButton.onClick.RemoveListener(OnPressRefreshButton);
    }

}
