/*
 * Drives the open conversation view: it rebuilds the message list for a chat, adds bubbles as
 * messages are sent or received, and sets the read marker on the current user's bubbles. Messages
 * from the current user go through rightBuilder, those from the other participant through
 * leftBuilder, and every result is added to one vertical container. leftPerson holds the other
 * participant's name between LoadConversation and ExitConversation. messagesSentFromMe tracks the
 * right-side bubbles that FriendReadAllMessages updates. Sending takes two calls:
 * SetMessageToSendByMe stores the text, then SendNewMessage uses it.
 */
using System;
using System.Collections.Generic;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UIModule.LayoutAutoResize;
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_ChatManager : Mn_Singleton<Mn_ChatManager>
    {
        [SerializeField]
        private Mn_ChatBuilder rightBuilder;

        [SerializeField]
        private Mn_ChatBuilder leftBuilder;

        [SerializeField]
        private Mn_VerticalAutoResize chat;

        [SerializeField]
        private Sprite visibilityImage;

        /// <summary>
        /// Name of the other participant; it is reset to Friend on exit, and messages whose sender
        /// matches neither this nor the current user are not shown.
        /// </summary>
        [SerializeField]
        private string leftPerson = "Friend";

        [SerializeField]
        private UnityEvent<S_MessageData, string, string> onAddedMessageByMe;

        [SerializeField]
        private UnityEvent<string, string> onEnteredInConversation;

        [SerializeField]
        private UnityEvent onExitedInConversation;

        [SerializeField]
        private UnityEvent<string> onAddedMessage;

        /// <summary>
        /// Right-side Mn_Message components of the open conversation, cleared on each load and on
        /// exit.
        /// </summary>
        List<Mn_Message> messagesSentFromMe = new List<Mn_Message>();

        private string message = string.Empty;

        [SerializeField]
        private SO_User user;


        /// <summary>
        /// Ids of messages in the open conversation; AddMessage ignores an id that is already
        /// present.
        /// </summary>
        [SerializeField]
        public List<string> messages = new List<string>();

        public void AddMessage(string msg)
        {
            if (!messages.Contains(msg))
                messages.Add(msg);
        }

        public void LoadConversation(S_ChatData chatData)
        {


            // Creo una copia modificabile della lista di messaggi
            List<S_MessageData> conversation = new List<S_MessageData>(chatData.messages);

            // The stored user decides which side counts as the current user; if it matches neither
            // person, the view is left as it was and no event fires.
            if (user.userName == chatData.person1)
            {
                SetNamesChatters(user.userName, chatData.person2);
            }
            else if (user.userName == chatData.person2)
            {
                SetNamesChatters(user.userName, chatData.person1);
            }
            else
            {
                Debug.LogError("Person this device does not match any of the chat participants.");
                return;
            }

            LoadConversation(conversation);

        }

        private void LoadConversation(List<S_MessageData> conversation)
        {
            // Both lists and the container are reset before rebuilding, so loading a second chat
            // does not mix its bubbles with the first.
            messagesSentFromMe.Clear();

            chat.ClearChildren();

            foreach (S_MessageData message in conversation)
            {
                if (message.senderName == user.userName)
                {
                    AddRightPersonMessage(message.message, message.momentSent, message.isRead);
                    AddMessage(message.id);
                    
                }
                else if (message.senderName == leftPerson)
                {
                    AddLeftPersonMessage(message.message, message.momentSent);
                    AddMessage(message.id);
                }


            }



            // Raised after all bubbles are built, with the current user and the other participant.
            onEnteredInConversation?.Invoke(user.userName, leftPerson);

        }

        public void ExitConversation()
        {
            onExitedInConversation?.Invoke();
            chat.ClearChildren();
            messagesSentFromMe.Clear();
            messages.Clear();

            // Restores the serialized default name so the next load starts from a known value.
            leftPerson = "Friend";
        }

        private void SetNamesChatters(string _senderName, string _recipientName)
        {
            user.userName = _senderName;
            leftPerson = _recipientName;
        }

        public void SetMessageToSendByMe(string message)
        {
            this.message = message;
        }

        public void SendNewMessage()
        {
            // The bubble is shown before the data record is built; both use the stored text, which
            // stays set after sending.
            AddRightPersonMessage(message);

            S_MessageData newMessage = new S_MessageData();
            // A new GUID string gives the message an id, which onAddedMessage passes on; the id is
            // not added to the messages list here.
            newMessage.id = Guid.NewGuid().ToString();
            newMessage.message = message;
            newMessage.senderName = user.userName;
            newMessage.momentSent = S_TimeAPIResponse.Now;
            newMessage.isRead = false;

            onAddedMessageByMe?.Invoke(newMessage, user.userName, leftPerson);
            onAddedMessage?.Invoke(newMessage.id);
        }

        public void AddRightPersonMessage(string message)
        {
            AddRightPersonMessage(message, S_TimeAPIResponse.Now, false);
        }

        /// <summary>
        /// When isRead is true the read sprite is set at once; otherwise the bubble keeps its
        /// current sprite.
        /// </summary>
        private void AddRightPersonMessage(string message, S_TimeAPIResponse momentSent, bool isRead)
        {
            Tuple<GameObject, Mn_Message> rightRect = rightBuilder.BuildMessage(message, momentSent);

            if (rightRect != null)
            {
                chat.AddItem(rightRect.Item1);

                messagesSentFromMe.Add(rightRect.Item2);

                if(isRead)
                rightRect.Item2.SetVisibility(visibilityImage);
            }
        }
        public void AddLeftPersonMessage(string message)
        {
            AddLeftPersonMessage(message, S_TimeAPIResponse.Now);
        }

        public void AddLeftPersonMessage(string message, S_TimeAPIResponse momentSent)
        {


            Tuple<GameObject, Mn_Message> leftRect = leftBuilder.BuildMessage(message, momentSent);

            if (leftRect != null)
            {
                chat.AddItem(leftRect.Item1);
            }
        }

        /// <summary>
        /// Sets the read sprite on every right-side bubble of the open conversation, including
        /// those already marked.
        /// </summary>
        public void FriendReadAllMessages()
        {
            foreach (Mn_Message message in messagesSentFromMe)
            {
                message.SetVisibility(visibilityImage);
            }
        }


    }
}
