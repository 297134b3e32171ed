/*
 * Loads a whole conversation between two named users from a server endpoint, exposed as a
 * singleton. RequestConversation stores both names and starts a POST with the table and the names.
 * The JSON reply is parsed into S_ChatData and passed to OnConversationReceived. The number of
 * messages written by the sender then goes to OnLoadedConversationData together with the receiver
 * name. A failed request is only logged, as is any exception while parsing or handling the reply.
 */
using System.Collections;
using System.Collections.Generic;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{

  public class Mn_GetConversation : Mn_Singleton<Mn_GetConversation>
  {
    [Header("Configurazione")]
    [SerializeField]
    string tableName;

    [SerializeField]
    string phpUrl;

    [Header("Eventi")]
    public ChatDataEvent OnConversationReceived;

    [SerializeField]
    public UnityEvent<string, int> OnLoadedConversationData;



    string senderName;
    string receiverName;

    /// <summary>
    /// Avvia il caricamento della conversazione con il receiver.
    /// </summary>
    public void RequestConversation(string sender,string receiver)
    {
      senderName = sender;
      receiverName = receiver;
      StartCoroutine(GetCoroutine());
    }

    IEnumerator GetCoroutine()
    {
      WWWForm form = new WWWForm();
      form.AddField("table", tableName);
      form.AddField("senderName",senderName);
      form.AddField("receiverName", receiverName);

      using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
      {
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
          string json = www.downloadHandler.text;

          // The try also wraps both event invocations, so an exception raised by a listener ends
          // in the same parse-error log.
          try
          {
            S_ChatData chatData = JsonUtility.FromJson<S_ChatData>(json);
            OnConversationReceived?.Invoke(chatData);

            var senderCount = chatData.GetMessagesCountBy(senderName);

            // This (string, int) pair matches the Init(receiver, currentCount) signature of
            // Mn_CheckNewMessagesLoop and Mn_GetNewMessages.
            OnLoadedConversationData?.Invoke(receiverName,senderCount);
          }
          catch
          {
            Debug.LogError("Errore nel parsing della conversazione JSON.");
          }
        }
        else
          Debug.LogError("Errore nella richiesta conversazione: " + www.error);
      }
    }
  }
}
