/*
 * Loads the full user list from a web endpoint, removes the given names and the current user, and
 * fills a dropdown with the rest. The chosen name is then used to start a new chat.
 * LoadUsersExcluding runs the request as a coroutine and raises OnUsersLoaded once the options are
 * in place. LoadChatWithUser later reads the selected option and raises OnStartChatWithUser with
 * the current user's name and the pick. JsonUtilityWrapper adapts the bare JSON array reply for
 * JsonUtility.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_AllUserManagment : MonoBehaviour
    {
        [SerializeField]
        private SO_User user;

        public string tableName = "B_Island_User_Chat_Credentials"; // Nome della tabella maiuscolo
        public string phpUrl = "https://chat-backend.example/games_files/general_files/php/chat_managment/accounts_managment/get_all_users.php";
        public TMP_Dropdown dropdown;

        [SerializeField]
        public UnityEvent OnUsersLoaded;

        [SerializeField]
        public UnityEvent<string, string> OnStartChatWithUser;

        /// <summary>
        /// Carica tutti gli utenti eccetto quelli specificati nella lista.
        /// </summary>
        /// <param name="otherUsers">Lista di utenti da escludere.</param>
        public void LoadUsersExcluding(List<string> otherUsers)
        {
            StartCoroutine(LoadUsersExcludingCoroutine(otherUsers));
        }

        private IEnumerator LoadUsersExcludingCoroutine(List<string> otherUsers)
        {
            WWWForm form = new WWWForm();
            form.AddField("tableName", tableName); // Passa il nome della tabella maiuscolo

            UnityWebRequest www = UnityWebRequest.Post(phpUrl, form);
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                string json = www.downloadHandler.text;

                List<string> users = JsonUtilityWrapper.FromJsonList(json);

                // Old options are cleared only after a successful reply; on failure the dropdown
                // keeps its previous contents and OnUsersLoaded does not fire.
                dropdown.ClearOptions();

                // Rimuovi dalla lista 'users' quelli presenti in 'otherUsers'
                foreach (var excluded in otherUsers)
                {
                    if (users.Contains(excluded))
                    {
                        // List.Remove drops only the first match, so a name the server returned
                        // twice leaves one copy in the list.
                        users.Remove(excluded);
                    }
                }

                // Remove returns false without error when the current user is not in the list.
                users.Remove(user.userName); // Rimuovi l'utente corrente dalla lista

                // Aggiungi al dropdown solo quelli rimasti
                dropdown.AddOptions(users);


                OnUsersLoaded?.Invoke();
            }
            else
            {
                Debug.LogError("Errore caricamento utenti: " + www.error);
            }
        }

        public void LoadChatWithUser()
        {
            // Reads the option text at the dropdown's current index, so the options must be
            // non-empty when this runs.
            string selectedUser = dropdown.options[dropdown.value].text;

            OnStartChatWithUser?.Invoke(user.userName, selectedUser);
        }
    }

    // Helper per leggere JSON array semplice
    public static class JsonUtilityWrapper
    {
        [System.Serializable]
        private class Wrapper
        {
            public List<string> list;
        }

        public static List<string> FromJsonList(string json)
        {
            // JsonUtility cannot parse a top-level array, so a reply such as ["x","y"] is wrapped
            // as {"list":["x","y"]} to map onto Wrapper.list.
            string newJson = "{\"list\":" + json + "}";
            Wrapper wrapper = JsonUtility.FromJson<Wrapper>(newJson);
            return wrapper.list;
        }
    }
}
