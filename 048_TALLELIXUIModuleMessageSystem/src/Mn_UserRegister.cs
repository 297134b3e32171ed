/*
 * Registers the user name and password held in the shared SO_User by posting them to a web
 * endpoint. The reply is mapped to one of three events: success, name already taken, or any other
 * failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{

    public class Mn_UserRegister : MonoBehaviour
{
    [SerializeField]
    private SO_User userScriptableObject;
    public UnityEvent OnRegistrationSuccess;
    public UnityEvent OnRegistrationFailed_UserExists;
    public UnityEvent OnRegistrationFailed_ServerError;

    [SerializeField]
    private string phpUrl = "https://chat-backend.example/games_files/general_files/php/chat_managment/accounts_managment/register_user.php";


    [SerializeField]
    private string tableName = "B_Island_User_Chat_Credentials";


    /// <summary>
    /// Tenta la registrazione utilizzando i dati presenti nella ScriptableObject.
    /// </summary>
    public  void TryRegister()
    {
        string userName = userScriptableObject.userName;
        string password = userScriptableObject.userPassword;

        StartCoroutine(SendRegisterRequest(userName, password));
    }

    private  IEnumerator SendRegisterRequest(string userName, string password)
    {
        WWWForm form = new WWWForm();
        // Unlike Mn_UserLogin, this form sends the table name under the key table.
        form.AddField("table", tableName);
        form.AddField("userName", userName);
        form.AddField("password", password);


        using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Errore durante la registrazione: " + www.error);
                OnRegistrationFailed_ServerError?.Invoke();
            }
            else
            {
                // Replies are trimmed and compared exactly: SUCCESS and EXISTS map to their own
                // events, and any other text raises OnRegistrationFailed_ServerError, as a request
                // error does.
                string response = www.downloadHandler.text.Trim();

                if (response == "SUCCESS")
                {
                    OnRegistrationSuccess?.Invoke();
                }
                else if (response == "EXISTS")
                {
                    OnRegistrationFailed_UserExists?.Invoke();
                }
                else
                {
                    OnRegistrationFailed_ServerError?.Invoke();
                }
            }
        }
    }
}
}
