using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.Api.PhpConnectionSystem
{
    /// <summary>
    /// Base of every component that POSTs a form to one PHP script and reads its JSON reply.
    /// Subclasses build the form, choose how to send it and override the response hooks.
    /// </summary>
    public abstract class Mn_PhpOperationBase : MonoBehaviour
    {
        [Header("PHP Connection")]
        [SerializeField] protected string phpFileUrl;
        [SerializeField] protected string tableName;
        [SerializeField] protected bool debugMode;

        [Header("Connection Events")]
        [SerializeField] public UnityEvent OnNoConnection;

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Builds the form and hands it to ExecuteOperation. A form that cannot be built (BuildFormData
        /// throws) is reported through OnFailureResponse with status "error", and nothing is sent.
        /// </summary>
        public void Execute()
        {
            WWWForm form;
            try
            {
                form = BuildFormData();
            }
            catch (Exception e)
            {
                OnFailureResponse(new PhpResponse { status = "error", message = e.Message });
                return;
            }

            ExecuteOperation(form);
        }

        protected abstract WWWForm BuildFormData();

        protected abstract void ExecuteOperation(WWWForm formData);

        /// <summary>
        /// POSTs the form to phpFileUrl; the reply arrives in the hooks a few frames later.
        /// </summary>
        protected void SendRequest(WWWForm formData)
        {
            StartCoroutine(Co_SendRequest(formData));
        }

        private IEnumerator Co_SendRequest(WWWForm formData)
        {
            using (UnityWebRequest www = UnityWebRequest.Post(phpFileUrl, formData))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    if (www.result == UnityWebRequest.Result.ConnectionError)
                        OnNoConnection?.Invoke();

                    OnFailureResponse(new PhpResponse { status = "error", message = www.error });
                    yield break;
                }

                // The raw text goes first, so subclasses can parse their own fields before the
                // common response arrives; the JSON status is not checked here.
                string json = www.downloadHandler.text;
                OnRawJsonReceived(json);
                OnSuccessResponse(ParseResponse(json));
            }
        }

        /// <summary>
        /// A body that is not a JSON object gives status "error" with the body as message.
        /// </summary>
        private static PhpResponse ParseResponse(string json)
        {
            try
            {
                PhpResponse parsed = JsonUtility.FromJson<PhpResponse>(json);
                if (parsed != null)
                    return parsed;
            }
            catch (ArgumentException)
            {
            }

            return new PhpResponse { status = "error", message = json };
        }

        protected virtual void OnRawJsonReceived(string jsonResponse)
        {
            if (debugMode)
                Debug.Log($"[{GetType().Name}] Raw JSON: {jsonResponse}", this);
        }

        protected virtual void OnSuccessResponse(PhpResponse response)
        {
            if (debugMode)
                Debug.Log($"[{GetType().Name}] {response.status}: {response.message}", this);
        }

        protected virtual void OnFailureResponse(PhpResponse response)
        {
            if (debugMode)
                Debug.LogWarning($"[{GetType().Name}] {response.status}: {response.message}", this);
        }
    }
}
