/*
 * Serializable record of one chat message: id, text, sender name, send time and read flag.
 * GetClone builds a new instance carrying the same five field values.
 */
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using UnityEngine;

namespace TALLELIX.UIModule.MessageSystem
{


    [System.Serializable]
    public struct S_MessageData
    {
        [SerializeField]
        public string id;

        [SerializeField]
        public string message;

        [SerializeField]
        public string senderName;

        [SerializeField]
        public S_TimeAPIResponse momentSent;
        
        [SerializeField]
        public bool isRead;

        
        public S_MessageData GetClone()
        {
            return new S_MessageData
            {
                id = id,
                message = message,
                senderName = senderName,
                momentSent = momentSent,
                isRead = isRead
            };
        }

        

    }
}
