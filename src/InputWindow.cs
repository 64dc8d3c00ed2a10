/*
 * Shows or hides its own GameObject, and starts hidden from Awake.
 */
using UnityEngine;

public class InputWindow : MonoBehaviour
{
    private void Awake()
    {
        HideInputWindow();
    }

    public void ShowInputWindow()
    {
        gameObject.SetActive(true);
    }

    public void HideInputWindow()
    {
        gameObject.SetActive(false);
    }
}
