using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Shows status text in the one MessageBox found in the scene.
/// </summary>
public class MessageBox : MonoBehaviour {
    [SerializeField]
    private Text mainMessage;

    public void DisplayMessage(string msg)
    {
        mainMessage.text = msg;
    }

    static public void ShowMessage(string msg)
    {
        // Searches the scene on every call; if no MessageBox exists, messages are silently
        // dropped.
        MessageBox messageBox = FindObjectOfType<MessageBox>();
        if (messageBox != null)
        {
            messageBox.DisplayMessage(msg);
        }
    }
}
