/*
 * Deletes one ticket on the PHP endpoint by its code. DeleteByCode trims and stores the code, then
 * calls the inherited Execute, and BuildFormData supplies a form holding the table, app
 * identifier, code and an optional API key. OnRawJsonReceived keeps the raw reply so
 * OnSuccessResponse can parse it itself and raise one of the deleted, not-found or rejected
 * events. Transport failures reported through OnFailureResponse also end in OnRejected.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UtilitySystem.AppInfoStats;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.Api.Tickets
{
    public class Mn_TicketTokenDeleter : Mn_PhpOperationBase
    {
        /// <summary>
        /// When on, the key below is posted as api_key; when off, that field is left out of the
        /// form.
        /// </summary>
        [Header("Security (Recommended)")]
        [SerializeField]
        private bool sendApiKey = true;
        [SerializeField]
        private string apiKey = "CHANGE_ME_STRONG";

        [Header("Events")]
        [SerializeField]
        public UnityEvent OnStartDelete;
        [SerializeField]
        public UnityEvent<string> OnDeleted;
        [SerializeField]
        public UnityEvent<string> OnNotFound;
        [SerializeField]
        public UnityEvent<string> OnRejected;

        /// <summary>
        /// Trimmed code from the last DeleteByCode call; BuildFormData refuses to build a form
        /// without it, and a not_found reply without a code reports this value instead.
        /// </summary>
        private string _codeToDelete;
        private string _lastRawJson;

        public void DeleteByCode(string code)
        {
            // Blank or whitespace-only input is refused before OnStartDelete fires, so listeners
            // get a rejection with no start event.
            if (string.IsNullOrWhiteSpace(code))
            {
                Debug.LogError("[Mn_TicketTokenDeleter] code is null/empty.", this);
                OnRejected?.Invoke("Invalid code.");
                return;
            }
            OnStartDelete?.Invoke();
            // Trimming means " AB12 " is sent and reported as "AB12".
            _codeToDelete = code.Trim();
            Execute();
        }

        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("tableName is empty.");
        
            if (string.IsNullOrWhiteSpace(phpFileUrl))
                throw new Exception("phpFileUrl is empty.");
        
            if (Mn_AppInfo.Instance == null)
                throw new Exception("Mn_AppInfo.Instance is null.");
        
            string appId = Mn_AppInfo.Instance.AppIdentifier;
            if (string.IsNullOrWhiteSpace(appId))
                throw new Exception("AppIdentifier is empty in Mn_AppInfo.");
        
            if (string.IsNullOrWhiteSpace(_codeToDelete))
                throw new Exception("No code to delete. Call DeleteByCode(code) first.");
        
            WWWForm form = new WWWForm();
            form.AddField("table", tableName);
            form.AddField("app_identifier", appId);
            form.AddField("code", _codeToDelete);

            if(sendApiKey)
                form.AddField("api_key", apiKey);

            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        protected override void OnRawJsonReceived(string jsonResponse)
        {
            _lastRawJson = jsonResponse;
        }

        protected override void OnSuccessResponse(PhpResponse baseResp)
        {
            
            // Parses the saved raw JSON; the base response only supplies the status and message
            // used when parsing gives nothing usable.
            PhpResponse resp = TryParseTicketsResponse(_lastRawJson, baseResp);

            string st = resp.status ?? string.Empty;
            string msg = resp.message ?? string.Empty;

            // Statuses are matched exactly and case-sensitively. Anything other than ok or
            // not_found, including an empty status, goes to OnRejected as "status: message", e.g.
            // status "denied" with message "bad key" gives "denied: bad key".
            switch (st)
            {
                case "ok":
                    OnDeleted?.Invoke(resp.code);
                    break;
        
                case "not_found":
                    // A reply that carries no code, such as the fallback response, reports the
                    // code that was requested.
                    OnNotFound?.Invoke(string.IsNullOrWhiteSpace(resp.code) ? _codeToDelete : resp.code);
                    break;
        
                default:
                    OnRejected?.Invoke(st + ": " + msg);
                    break;
            }
        }

        protected override void OnFailureResponse(PhpResponse baseResp)
        {
            string reason = baseResp != null ? baseResp.status + ": " + baseResp.message : "Failure (null).";
            OnRejected?.Invoke(reason);
        }

        /// <summary>
        /// Returns the parsed reply when one is usable. Otherwise it returns a response built from
        /// the base one, or "error" and "No response." when that is null. Invalid JSON makes
        /// JsonUtility throw, and the catch turns that into the fallback.
        /// </summary>
        private static PhpResponse TryParseTicketsResponse(string rawJson, PhpResponse fallback)
        {
            PhpResponse fallbackResponse = new PhpResponse
            {
                status = fallback != null ? fallback.status : "error",
                message = fallback != null ? fallback.message : "No response.",
                code = null // unknown on failure; keep null so we can fallback
            };

            if (string.IsNullOrWhiteSpace(rawJson))
                return fallbackResponse;

            try
            {
                PhpResponse parsed = JsonUtility.FromJson<PhpResponse>(rawJson);
                if (parsed == null)
                    return fallbackResponse;

                // Ensure status/message exist even if JSON is partial
                if (string.IsNullOrWhiteSpace(parsed.status))
                {
                    // Status and message are replaced together, so a reply like {"code":"X"} takes
                    // both from the fallback while keeping its own code.
                    parsed.status = fallbackResponse.status;
                    parsed.message = fallbackResponse.message;
                }

                return parsed;
            }
            catch
            {
                return fallbackResponse;
            }
        }
    }
}
