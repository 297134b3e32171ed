/*
 * Polls a web endpoint with a sender and a receiver name and raises OnMessageRead or
 * OnMessageNotRead after each successful answer. EnableCheck stores the pair and starts a loop
 * that sends one request, waits for it to finish and sends the next with no delay. DisableCheck
 * stops the loop. The stored coroutine handle lets OnEnable restart a check that was running when
 * the object was disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_CheckMessageRead : MonoBehaviour
    {
        [Header("Config")]
        [SerializeField]
        private string tableName = "B_Island_Users_Chat";

        [SerializeField]
        private string phpUrl = "https://chat-backend.example/games_files/general_files/php/chat_managment/check_if_read.php";

        [Header("Events")]
        public UnityEvent OnMessageRead;
        public UnityEvent OnMessageNotRead;

        private string senderName;
        private string receiverName;

        /// <summary>
        /// Non-null while a check is meant to run; DisableCheck nulls it, which keeps OnEnable from
        /// restarting the loop.
        /// </summary>
        private Coroutine checkCoroutine;

        public void EnableCheck(string sender, string receiver)
        {
            senderName = sender;
            receiverName = receiver;

            // A second call while the loop runs only swaps the names; the next request picks up
            // the new values because the form is built at the start of each request.
            if (checkCoroutine == null)
                checkCoroutine = StartCoroutine(CheckLoop());
        }

        private void OnEnable()
        {
            // Unity stops the loop on disable; a check that was on resumes.
            if (checkCoroutine != null)
                checkCoroutine = StartCoroutine(CheckLoop());
        }

        public void DisableCheck()
        {
            if (checkCoroutine != null)
            {
                StopCoroutine(checkCoroutine);
                checkCoroutine = null;
            }
        }

        private IEnumerator CheckLoop()
        {
            while (true)
            {
                // Each pass waits for the nested request to finish, so this loop never has more
                // than one request in flight.
                yield return StartCoroutine(CheckCoroutine());
                
            }
        }

        private IEnumerator CheckCoroutine()
        {
            // Create the form with the required fields
            WWWForm form = new WWWForm();
            form.AddField("table", tableName);
            form.AddField("senderName", senderName);
            form.AddField("receiverName", receiverName);

            // Send the web request
            using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
            {
                // Wait for the request to complete
                yield return www.SendWebRequest();

                // Check if the request was successful
                if (www.result != UnityWebRequest.Result.Success)
                {
                    // If there's an error, log it
                    Debug.LogError("Errore check_if_read: " + www.error);
                }
                else
                {
                    // Read the response
                    string response = www.downloadHandler.text.Trim();

                    // Invoke the appropriate event based on the response
                    if (response == "true")
                    {

                        OnMessageRead?.Invoke();
                    
                    }
                    else
                    {

                        OnMessageNotRead?.Invoke();
                    
                    }
                }
            }
        }


    }
}
