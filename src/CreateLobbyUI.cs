/*
 * Reads a lobby name from a child input field and, when the Enter button is clicked, creates the
 * lobby if the name is long enough. The child objects are found by name in Start. A NetworkManager
 * is spawned from Resources if none exists yet, and then the name is passed to LobbyManager.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class CreateLobbyUI : MonoBehaviour
{
    TMP_InputField _lobbyNameInputField;
    Button _createLobbyButton;
    string _lobbyName;
    const int MIN_LOBBY_NAME_LENGTH = 4;
    void Start()
    {
        // The children must be named exactly as written here, or Find returns null and Start
        // throws.
        _lobbyNameInputField = transform.Find("LobbyNameInputField").GetComponent<TMP_InputField>();
        _createLobbyButton = transform.Find("EnterLobbyButton").GetComponent<Button>();

        _createLobbyButton.onClick.AddListener(TryCreateLobby);
    }

    bool IsInputValid(string input)
    {
        // Only length is checked, so "abc" (3) is rejected while "abcd" (4), even if it is all
        // spaces, is accepted.
        return input.Length >= MIN_LOBBY_NAME_LENGTH;
    }

    void TryCreateLobby()
    {
        if (IsInputValid(_lobbyNameInputField.text))
        {
            Debug.Log("Valid lobby name has been entered. Lobby name length is longer or equal to 4.");
            CreateLobby();
        }
        else
        {
            Debug.Log("No valid lobby name has been entered. Lobby name length must be longer or equal to 4.");
        }
    }

    void CreateLobby()
    {
        // The lobby call needs a NetworkManager, so one is created from the prefab the first time
        // a lobby is made.
        if (NetworkManager.Singleton == null)
        {
            Instantiate(Resources.Load("NetworkManager") as GameObject);
        }

        _lobbyName = _lobbyNameInputField.text;
        LobbyManager.Instance.CreateLobby(_lobbyName);
    }

    private void OnDestroy()
    {
        // The listener is removed here because it was added in Start.
        _createLobbyButton.onClick.RemoveListener(TryCreateLobby);
    }
}
