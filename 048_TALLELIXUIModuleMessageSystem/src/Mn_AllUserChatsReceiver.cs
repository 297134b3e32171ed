/*
 * Fetches every chat that involves the current user from a web endpoint and turns each non-empty
 * one into a pooled preview row inside a vertical auto-resizing container.
 * DownloadPreviewChatsWithUser checks the user name and starts the coroutine. The coroutine posts
 * the table and user name, deserialises the reply and hands a chat-to-sprite map to
 * OnDownloadedAllChatsWithUser, which can also be called directly when avatars are already loaded.
 * After all rows are built, the names of the other participants are broadcast through
 * onChatWithOtherUsersLoaded.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UIModule.LayoutAutoResize;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.UIModule.MessageSystem
{

    public class Mn_AllUserChatsReceiver : MonoBehaviour
    {
        /// <summary>
        /// JSON envelope for the reply: the body is expected to be an object whose chats key holds
        /// the chat array, which Newtonsoft maps onto this field.
        /// </summary>
        [System.Serializable]
        public class S_ChatDataListWrapper
        {
            public List<S_ChatData> chats;
        }

        [Header("UI & Pooling")]
        [SerializeField]
        private Mn_Pooler chatsPooler;

        [SerializeField]
        private Mn_VerticalAutoResize chatsContainer;

        [SerializeField]
        private Sprite visibilityImage;

        [SerializeField]
        private Sprite notVisibilityImage;

        /// <summary>
        /// Receives the other participants' names, one per built row; FormerlySerializedAs keeps
        /// listeners saved under the old field name in existing scenes and prefabs.
        /// </summary>
        [FormerlySerializedAs("onUiLoaded")]
        [Header("Events")]
        [SerializeField]
        public UnityEvent<List<string>> onChatWithOtherUsersLoaded;

        [Header("User Data & Server")]
        [SerializeField]
        public SO_User userScriptableObject;

        [SerializeField]

        private string tableName = "B_Island_Users_Chat";

        [SerializeField]

        private string phpUrl = "https://chat-backend.example/games_files/general_files/php/chat_managment/get_all_chats_for_user.php";






        public void DownloadPreviewChatsWithUser()
        {
            // An empty or null user name stops here with an error log, and no request is sent.
            if (string.IsNullOrEmpty(userScriptableObject.userName))
            {
                Debug.LogError("User name is not set in the User Scriptable Object.");
                return;
            }

            StartCoroutine(GetAllChatsCoroutine());
        }

        private IEnumerator GetAllChatsCoroutine()
        {
            WWWForm form = new WWWForm();
            form.AddField("table", tableName);
            form.AddField("userName", userScriptableObject.userName);

            // The using block disposes the request once the coroutine leaves it, on success and on
            // failure alike.
            using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
            {
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.Success)
                {
                    S_ChatDataListWrapper wrapper =
                        JsonConvert.DeserializeObject<S_ChatDataListWrapper>(www.downloadHandler.text);

                    // No avatars are downloaded on this path, so every chat is paired with a null
                    // sprite, which Mn_User.Init then assigns to its image.
                    Dictionary<S_ChatData, Sprite> chatsWithSprites = new Dictionary<S_ChatData, Sprite>();
                    foreach (S_ChatData chat in wrapper.chats)
                    {
                        chatsWithSprites[chat] = null;
                    }

                    OnDownloadedAllChatsWithUser(chatsWithSprites);
                }
                else
                {
                    // A failed request only logs; no event fires and the rows already in the
                    // container stay as they were.
                    Debug.LogError("Errore durante la richiesta al server: " + www.error);
                }
            }
        }

        

        /// <summary>
        /// Costruisce e aggiunge i componenti UI per ciascuna chat ricevuta,
        /// inclusi avatar delle chat, preview dell’ultimo messaggio e contatori.
        /// </summary>
        /// <param name="chats">Dictionary di chat scaricate con già caricati gli avatar</param>
        public void OnDownloadedAllChatsWithUser(Dictionary<S_ChatData, Sprite> chats)
        {
            // Clears the container before building, so each call shows only the chats passed in.
            chatsContainer.ClearChildren();

            List<string> chatsWithOtherUsers = new List<string>();

            foreach (KeyValuePair<S_ChatData, Sprite> chat in chats)
            {
                // Chats with a null or empty message list are skipped before anything reads their
                // last message, so Last() and GetNumberOfMessagesToBeRead only ever see non-empty
                // lists; a skipped chat gets no row and no name in the event list.
                if (chat.Key.messages == null || chat.Key.messages.Count == 0)
                {
                    Debug.LogWarning("Chat vuota tra " + chat.Key.person1 + " e " + chat.Key.person2);
                    continue;
                }

                // Takes a free Mn_User from the pool and activates it, so rows are reused across
                // calls rather than created.
                Mn_User chatUser = chatsPooler.GetFirstAvailableComponent<Mn_User>();
                chatsPooler.ActivateComponent(chatUser, true);

                // If the current user is person1 the row shows person2; otherwise it shows
                // person1, even when the user matches neither participant.
                string otherUser = userScriptableObject.userName == chat.Key.person1
                    ? chat.Key.person2
                    : chat.Key.person1;

                chatsWithOtherUsers.Add(otherUser);

                S_MessageData lastMessage = chat.Key.messages.Last();
                // The exact, case-sensitive name comparison decides both the seen marker on the
                // row and the timestamp setup below.
                bool lastMessageByMe = lastMessage.senderName == userScriptableObject.userName;

                // Inizializza il componente con i dati presi dalla chat e dal mittente
                chatUser.Init(
                    userScriptableObject.userName,
                    otherUser,
                    chat.Value,
                    lastMessage.message,
                    chat.Key.GetNumberOfMessagesToBeRead(),
                    lastMessageByMe
                );

                // Only rows whose last message was sent by the current user get a send time and a
                // read or unread sprite; the Mn_Message is fetched from the same GameObject as the
                // Mn_User.
                if (lastMessageByMe)
                {
                    Mn_Message messageComponent = chatUser.gameObject.GetComponent<Mn_Message>();
                    messageComponent.Init(lastMessage.momentSent);
                    messageComponent.SetVisibility(lastMessage.isRead ? visibilityImage : notVisibilityImage);
                }

                chatsContainer.AddItem(chatUser.gameObject);
            }

            // The list holds one name per built row, in dictionary iteration order; its
            // List<string> type matches the parameter of Mn_AllUserManagment.LoadUsersExcluding.
            onChatWithOtherUsersLoaded?.Invoke(chatsWithOtherUsers);
        }

        


    }

}
