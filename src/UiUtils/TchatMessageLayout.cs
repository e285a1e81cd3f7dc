/*
 * Fills one chat row. It keeps the sender id so the name can be recolored later, bolds the name on
 * the player's own messages, applies the sender color, and sets the message text with emoji
 * fallback.
 */
using ClientServer;
using TMPro;
using Tools;
using UnityEngine;

namespace UiUtils
{
    public class TchatMessageLayout: MonoBehaviour
    {
        public TMP_Text playerNameText;
        public TMP_Text messageText;
        public string SenderId { get; private set; }

        public void Init(string senderName, TchatMessage message, bool isMe, Color senderColor)
        {
            SenderId = message.Sender.Id;

            string playerName = isMe ? TextTool.WithBoldFont(senderName) : senderName;

            playerNameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            playerNameText.text = playerName;
            UpdateSenderColor(senderColor);

            messageText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            EmojiTextHelper.EnableEmojiFallback(messageText);
            messageText.text = message.Message;
            
            // Rows whose message cannot be displayed are still created but stay inactive.
            gameObject.SetActive(message.CanBeDisplayed);
        }

        public void UpdateSenderColor(Color color)
        {
            playerNameText.color = color;
        }
    }
}
