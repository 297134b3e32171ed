/*
 * Sends the stored user name and password to a verification endpoint and raises OnLogin or
 * OnLoginFailed from the reply. CheckCredentials starts the coroutine. The credentials are read
 * from the shared SO_User when the form is built, so they must be set before the call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_UserLogin : MonoBehaviour
    {
        [SerializeField]
        private SO_User user;

        [Header("Input dati")]
        [SerializeField]
        private string phpUrl = "https://chat-backend.example/games_files/general_files/php/chat_managment/accounts_managment/verify_user.php";


        [SerializeField]
        private string tableName = "B_Island_User_Chat_Credentials";


        [SerializeField]
        public UnityEvent OnLogin;
        [SerializeField]
        public UnityEvent OnLoginFailed;


        public void CheckCredentials()
        {

            StartCoroutine(SendCredentials());
        }

        private IEnumerator SendCredentials()
        {
            WWWForm form = new WWWForm();

            // Aggiungiamo i dati da inviare come campi del form
            form.AddField("tableName", tableName);
            form.AddField("userName", user.userName);
            form.AddField("password", user.userPassword);

            // Creiamo la richiesta HTTP POST
            UnityWebRequest www = UnityWebRequest.Post(phpUrl, form);

            // Inviamo la richiesta e attendiamo la risposta
            yield return www.SendWebRequest();

            // Controlliamo la risposta
            if (www.result == UnityWebRequest.Result.Success)
            {
                string response = www.downloadHandler.text;
                Debug.Log("Risposta dal server: " + response);
                // The reply is logged in full and then searched for the exact substring
                // "match":true with no space; a reply formatted as "match": true counts as a
                // failed login.
                if (response.Contains("\"match\":true"))
                {
                    
                    OnLogin?.Invoke();
                }
                else
                {
                    OnLoginFailed?.Invoke();
                }
            }
            else
            {
                // Request errors raise OnLoginFailed as well, the same event as rejected
                // credentials.
                Debug.LogError("Errore nella richiesta: " + www.error);
                OnLoginFailed?.Invoke();
            }
        }
    }
}
