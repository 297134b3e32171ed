/*
 * Fetches messages for the current conversation and reports those the chat does not yet hold. Init
 * must run first to set the receiver and the starting count, which is posted as localCount along
 * with the table and both user names. RequestNewMessages then starts one request per call. Each
 * returned message whose id is absent from Mn_ChatManager.Instance.messages adds one to the count
 * and is routed by author. Own messages go to OnNewMessageByMeReceived, while others' text goes to
 * OnNewMessageByOtherUserReceived, followed by their id to OnNewMessageReceivedID.
 */
using System.Collections;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{
  public class Mn_GetNewMessages : MonoBehaviour
  {
    [SerializeField]
    string tableName;

    [SerializeField]
    string phpUrl;

    [SerializeField]
    SO_User user;

    // ---------------------------
    // Eventi UnityEvent
    // ---------------------------
    public UnityEvent<string> OnNewMessageByOtherUserReceived;
    public UnityEvent<string> OnNewMessageReceivedID;
    public UnityEvent<string> OnNewMessageByMeReceived;


    string receiverName;

    /// <summary>
    /// Grows by one for each unseen message, so the next request posts the updated total; starting
    /// at 10, a reply with 3 unseen messages makes the next request send localCount 13.
    /// </summary>
    int localMessageCount;

    // ---------------------------
    // Imposta parametri prima di richiedere i nuovi messaggi
    // ---------------------------
    public void Init(string receiver, int currentCount)
    {
      receiverName = receiver;
      localMessageCount = currentCount;
    }

    /// <summary>
    /// Richiede al server i nuovi messaggi da aggiungere alla chat corrente.
    /// </summary>
    public void RequestNewMessages()
    {
      StartCoroutine(GetNewMessagesCoroutine());
    }

    IEnumerator GetNewMessagesCoroutine()
    {
      WWWForm form = new WWWForm();
      form.AddField("table", tableName);
      form.AddField("senderName", user.userName);
      form.AddField("receiverName", receiverName);
      form.AddField("localCount", localMessageCount);

      using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
      {
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
          string json = www.downloadHandler.text;

          try
          {
            var newChat = JsonUtility.FromJson<S_ChatData>(json);

            foreach (var msg in newChat.messages)
            {
              // Skips any message whose id is already in the chat manager's list, so a reply that
              // repeats known messages raises no events for them.
              if (!Mn_ChatManager.Instance.messages.Contains(msg.id))
              {
                localMessageCount++;

                if (msg.senderName == user.userName)
                {
                  OnNewMessageByMeReceived?.Invoke(msg.message);
                }
                else
                {
                  OnNewMessageByOtherUserReceived?.Invoke(msg.message);

                  OnNewMessageReceivedID?.Invoke(msg.id);
                }
              }
            }
          }
          catch
          {
            Debug.LogError("Errore nel parsing dei nuovi messaggi.");
          }
        }
        else
          Debug.LogError("Errore nel caricamento nuovi messaggi: " + www.error);
      }
    }
  }
}
