/*
 * Shows one chat preview row with the other user's avatar, an unread-count badge and a marker when
 * the current user sent the last message. On click it passes the stored writer and other user
 * names to the Mn_GetConversation singleton's RequestConversation.
 */
using TMPro;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_User : MonoBehaviour
    {
        [SerializeField]
        private int maxCharacters = 20;

        private string writerUserName = "";
        private string otherUserName = "";
        private string lastMessage = "";

        [SerializeField]
        private Image userImage;

        [SerializeField]
        private GameObject messagesToBeReadGameObject;

        [SerializeField]
        private GameObject messageVisualizedGameObject;



        public void Init(string _writerUserName, string _userName, Sprite image, string _lastMessage, int messagesToBeRead, bool lastMessageByMe)
        {
            writerUserName = _writerUserName;
            otherUserName = _userName;


            // Text longer than maxCharacters is cut and given an ellipsis: with 20, a 25-character
            // message keeps its first 20 and becomes 23 characters, while exactly 20 is kept
            // whole.
            if (_lastMessage.Length > maxCharacters)
            {
                _lastMessage = _lastMessage.Substring(0, maxCharacters);
                lastMessage = _lastMessage + "...";
            }
            else
                lastMessage = _lastMessage;


            if (userImage != null)
                userImage.sprite = image;



            // A zero count hides the badge; otherwise the first TextMeshProUGUI under it shows the
            // number.
            if (messagesToBeRead == 0)
            {
                messagesToBeReadGameObject.SetActive(false);
            }
            else
            {
                messagesToBeReadGameObject.SetActive(true);
                TextMeshProUGUI messagesToBeReadText = messagesToBeReadGameObject.GetComponentInChildren<TextMeshProUGUI>();

                if (messagesToBeReadText != null)
                    messagesToBeReadText.text = messagesToBeRead.ToString();
            }

            // The marker depends only on who sent last, not on whether that message was read.
            if (lastMessageByMe)
            {
                messageVisualizedGameObject.SetActive(true);
            }
            else
            {
                messageVisualizedGameObject.SetActive(false);
            }



        }

        public void OnClicked()
        {
            Mn_Singleton<Mn_GetConversation>.Instance.RequestConversation(writerUserName, otherUserName);
        }
    }
}
