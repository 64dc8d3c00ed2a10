/*
 * Keeps the last awakened loader in Instance and loads MenuScene when continue is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public static SceneLoader Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void OnClickContinueToMenu()
    {
        SceneManager.LoadScene("MenuScene");
    }
}
