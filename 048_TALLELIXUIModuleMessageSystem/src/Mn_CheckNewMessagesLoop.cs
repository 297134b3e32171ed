/*
 * Polls a server endpoint every two seconds to learn whether the conversation between the
 * configured user and a receiver has messages not shown yet. Init sets the receiver and count and
 * starts the loop. Each round posts the table, both names and the ids already held by
 * Mn_ChatManager.Instance as JSON, then reads back a plain integer. A positive count raises
 * OnNewMessagesFound and zero or less raises OnNoNewMessages, while an unparsable reply or a
 * failed request is only logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{
  public class Mn_CheckNewMessagesLoop : MonoBehaviour
  {

    [SerializeField]
    private string tableName;

    [SerializeField]
    private string phpUrl;

    public UnityEvent OnNewMessagesFound;
    public UnityEvent OnNoNewMessages;

    string receiverName;
    int localMessageCount;
    bool isRunning;


    [SerializeField]
    private SO_User user;




    public void Init(string receiver, int currentCount)
    {
      receiverName = receiver;
      localMessageCount = currentCount;
      Play();
    }

    void OnEnable()
    {
      // Unity stops the loop on disable; a loop that was running resumes.
      if (isRunning)
        Play();
    }

    void Play()
    {
      // Cancels any loop already running on this behaviour, so repeated Init or OnEnable calls
      // never leave two polls in flight.
      StopAllCoroutines();
      isRunning = true;
      StartCoroutine(CheckLoopCoroutine());
    }

    public void Stop()
    {
      // Only clears the flag, which the while condition sees after the current request and the
      // two-second wait finish; OnEnable will then not resume polling either.
      isRunning = false;
    }



    IEnumerator CheckLoopCoroutine()
    {
      while (isRunning)
      {
        yield return StartCoroutine(CheckForNewMessages());
        yield return new WaitForSeconds(2f); // polling interval
      }
    }

    IEnumerator CheckForNewMessages()
    {
      WWWForm form = new WWWForm();
      form.AddField("table", tableName);
      form.AddField("senderName", user.userName);
      form.AddField("receiverName", receiverName);
      var wrapper = new MessageIdListWrapper
      {
        ids = Mn_ChatManager.Instance.messages
      };
      // JsonUtility cannot serialize a bare list, so the ids are wrapped in an object and sent as,
      // for example, {"ids":["a","b"]}.
      string json = JsonUtility.ToJson(wrapper);
      form.AddField("seenIdsJson", json);


      using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
      {
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
          if (int.TryParse(www.downloadHandler.text, out int count))
          {
            if (count > 0)
            {
              localMessageCount += count;
              OnNewMessagesFound?.Invoke();
            }
            else
              OnNoNewMessages?.Invoke();
          }
          else
            Debug.LogError("Risposta non valida dal server: " + www.downloadHandler.text);
        }
        else
          Debug.LogError("Errore nella richiesta di check nuovi messaggi: " + www.error);
      }



    }









    [System.Serializable]
    class MessageIdListWrapper
    {
      public List<string> ids;
    }




  }
}
