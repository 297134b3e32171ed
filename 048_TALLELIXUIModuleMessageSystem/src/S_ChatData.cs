/*
 * Serializable record of a two-person chat and its ordered messages. Its helpers count unread
 * trailing messages, look up a send time by id and count messages per sender.
 */
using System.Collections.Generic;
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using UnityEngine;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.UIModule.MessageSystem
{


    [System.Serializable]
    public struct S_ChatData
    {
        [SerializeField]
        public string person1;

        [SerializeField]
        public string person2;

        [SerializeField]
        public List<S_MessageData> messages;

        /// <summary>
        /// Counts unread messages in the final run by the last sender, since any message from
        /// someone else resets the count. For senders X, Y, X (unread), X (unread) the result is 2.
        /// </summary>
        public int GetNumberOfMessagesToBeRead()
        {
            //get message by the last person that I had sent , so that It has not been read by me
            string lastSenderName = messages.Last().senderName;

            int toBeReadMessages = 0;
            foreach (S_MessageData message in messages)
            {
                if (message.senderName == lastSenderName)
                {
                    if (message.isRead == false)
                        toBeReadMessages++;
                }
                else
                {
                    toBeReadMessages = 0;
                }
            }





            return toBeReadMessages;
        }

        public S_TimeAPIResponse GetData(string id)
        {
            foreach (S_MessageData message in messages)
                if (message.id == id)
                    return message.momentSent;

            // An unknown id logs an error and returns a default S_TimeAPIResponse.
            Debug.LogError("No message found for the given ID: " + id);
            return new S_TimeAPIResponse();
        }

        public int GetMessagesCountBy(string senderName)
        {
            int count = 0;

            foreach(S_MessageData message in messages)
                if (message.senderName == senderName)
                    count++;

            return count;
        }
    }
}
