using UnityEngine;

namespace UiUtils
{
    /// <summary>
    /// Marks a control (the chat's send button) whose press gives the focus back to the input field
    /// instead of keeping it: TchatLayout refocuses its field after the send.
    /// </summary>
    public class InputFieldRefocusable : MonoBehaviour
    {
    }
}
