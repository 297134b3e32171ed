/*
 * Repeatedly asks a server endpoint to mark the messages one user sent to another as read.
 * EnableCheck stores the sender and reader and starts a loop that posts the table and both names.
 * Each successful reply raises OnMarkedAsRead, and failures are logged. DisableCheck clears the
 * flag, so the loop ends once the request in flight completes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.MessageSystem
{
  public class Mn_MarkMessagesAsRead : MonoBehaviour
  {
    [SerializeField]
    string tableName = "B_Island_Users_Chat";

    [SerializeField]
    string phpUrl = "https://chat-host.example/games_files/general_files/php/chat_managment/mark_as_read.php";

    bool check;

    string senderName;

    string readerName;

    public UnityEvent OnMarkedAsRead;

    public void EnableCheck(string sender, string reader)
    {
      senderName = sender;
      readerName = reader;
      check = true;
      // Stops a previous loop, so a second EnableCheck replaces it rather than running two loops
      // side by side.
      StopAllCoroutines();
      StartCoroutine(LoopCheckCoroutine());
    }

    public void DisableCheck()
    {
      check = false;
    }

    IEnumerator LoopCheckCoroutine()
    {
      while (check)
      {
        yield return StartCoroutine(MarkCoroutine(senderName, readerName));
      }
    }

    IEnumerator MarkCoroutine(string sender, string reader)
    {
      WWWForm form = new WWWForm();
      form.AddField("table", tableName);
      form.AddField("senderName",sender);
      form.AddField("readerName", reader); 

      using (UnityWebRequest www = UnityWebRequest.Post(phpUrl, form))
      {
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
          Debug.LogError("Errore mark_as_read: " + www.error);
        else
        {
          Debug.Log("Messaggi segnati come letti.");
          OnMarkedAsRead?.Invoke();
        }
      }
    }
  }
}
