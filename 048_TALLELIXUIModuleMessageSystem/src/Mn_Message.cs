/*
 * Holds the send time of one message bubble, both as the full value and as two-digit hour and
 * minute strings, and swaps its read-marker sprite on request.
 */
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_Message : MonoBehaviour
    {

        [SerializeField]
        private Image visibilityImage;

        private string hourSent;
        private string minuteSent;
        private S_TimeAPIResponse momentSent;

        public void Init(S_TimeAPIResponse _momentSent)
        {
            string hour = "";
            string minute = "";

            // Values below 10 get a leading zero: hour 9 and minute 5 become 09 and 05, while 14
            // stays 14.
            if (_momentSent.hour < 10)
                hour = "0" + _momentSent.hour.ToString();
            else
                hour = _momentSent.hour.ToString();

            if (_momentSent.minute < 10)
                minute = "0" + _momentSent.minute.ToString();
            else
                minute = _momentSent.minute.ToString();

            hourSent = hour;
            minuteSent = minute;

            momentSent = _momentSent;

        }

        public void SetVisibility(Sprite visibility)
        {
            // Bubbles without a marker image ignore the call.
            if (visibilityImage != null)
                visibilityImage.sprite = visibility;

        }

        public S_TimeAPIResponse GetMomentSent()
        {
            return momentSent;
        }
    }
}
