/*
 * Posts one chat message to a server endpoint. Send serializes the S_MessageData with JsonUtility
 * and sends it as form fields together with the table, sender and receiver names. A successful
 * reply invokes onSent; a failed one is only logged and nothing retries.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{
  public class Mn_SendMessageToServer : MonoBehaviour
  {
    [SerializeField]
    string tableName = "B_Island_Users_Chat";

    [SerializeField]
    string phpUrl = "https://chat-host.example/games_files/general_files/php/chat_managment/send_message.php";



    [SerializeField]
    UnityEvent onSent;

    public void Send(S_MessageData messageData, string sender, string receiver)
    {
      string json = JsonUtility.ToJson(messageData);
      StartCoroutine(SendCoroutine(json,sender, receiver));
    }

    IEnumerator SendCoroutine(string messageJson, string sender, string receiver)
    {
      WWWForm form = new WWWForm();
      form.AddField("table", tableName);
      // These form keys are sender and receiver, unlike the senderName and receiverName keys used
      // by the other requests in this module.
      form.AddField("sender",sender);
      form.AddField("receiver", receiver);
      form.AddField("message_json", messageJson);

      using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
      {
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
          Debug.LogError("SendMessage error: " + www.error);
        else
        {
          Debug.Log("Message sent successfully.");
          onSent?.Invoke();
        }
      }
    }
  }
}
