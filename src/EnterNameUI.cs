/*
 * Asks for a player name in a child input field and, when Continue is clicked, checks that it has
 * at least four characters. A valid name is then used to authenticate with LobbyManager before
 * SceneLoader moves on to the menu. An invalid name only logs a message, and the player stays on
 * this screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnterNameUI : MonoBehaviour
{
    Button _continueButton;
    TMP_InputField _playerNameInputField;
    string _playerName;
    const int PLAYER_NAME_MIN_LENGTH = 4;
    public void Start()
    {
        _playerNameInputField = transform.Find("PlayerNameInputField").GetComponent<TMP_InputField>();
        _continueButton = transform.Find("ContinueButton").GetComponent<Button>();

        _continueButton.onClick.AddListener(TryContinue);
    }

    private bool IsInputValid(string input)
    {
        // Whitespace counts toward the length, so "    " passes and "Bob" (3) fails.
        return input.Length >= PLAYER_NAME_MIN_LENGTH;
    }

    private void TryContinue()
    {
        if (IsInputValid(_playerNameInputField.text))
        {
            Debug.Log("Valid name has been entered. Name length is longer or equal to 4.");
            ContinueToMainMenu();
        }
        else
        {
            Debug.Log("No valid name has been entered. Name length must be longer or equal to 4.");
        }
    }

    private void ContinueToMainMenu()
    {
        // Set player name
        _playerName = _playerNameInputField.text;
        Debug.Log("Player name: " + _playerName);

        // Authentication is started before the scene change, so the name is already handed over
        // when the menu loads.
        LobbyManager.Instance.Authenticate(_playerName);

        SceneLoader.Instance.OnClickContinueToMenu();
    }

    private void OnDestroy()
    {
        // This undoes the listener added in Start.
        _continueButton.onClick.RemoveListener(TryContinue);
    }
}
