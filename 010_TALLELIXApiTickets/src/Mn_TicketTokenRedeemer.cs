/*
 * Redeems a ticket code for a player. The code and nickname come from the inspector or the two
 * setters, and Redeem calls the inherited Execute. BuildFormData checks the configuration and
 * supplies table, app identifier, trimmed code, trimmed nickname and an optional API key.
 * OnRawJsonReceived keeps the raw reply, and OnSuccessResponse parses it to choose between the
 * redeemed, already-redeemed, not-found and rejected events. Transport failures also go to
 * OnRejected. The input fields keep their values between calls, so calling Redeem again resends
 * the same code and nickname.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UtilitySystem.AppInfoStats;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.Api.Tickets
{
    public class Mn_TicketTokenRedeemer : Mn_PhpOperationBase
    {
        [Header("Input")]
        [SerializeField]
        private string inputCode;
        [SerializeField]
        private string playerNickname;

        [Header("Redeem Events")]
        [SerializeField]
        public UnityEvent<string> OnRedeemed;
        [SerializeField]
        public UnityEvent OnAlreadyRedeemed;
        [SerializeField]
        public UnityEvent OnNotFound;
        [SerializeField]
        public UnityEvent<string> OnRejected;

        [Header("Security (Recommended)")]
        [SerializeField]
        private bool sendApiKey = true;
        [SerializeField]
        private string apiKey = "CHANGE_ME_STRONG";

        /// <summary>
        /// Raw reply text kept for OnSuccessResponse, which parses it itself instead of using only
        /// the base response.
        /// </summary>
        private string _lastRawJson;

        /// <summary>
        /// Stored as given; whitespace is trimmed only when the form is built.
        /// </summary>
        public void SetInputCode(string code)
        {
            inputCode = code;
        }

        public void SetPlayerNickname(string nick)
        {
            playerNickname = nick;
        }

        /// <summary>
        /// Nothing is checked here. Missing input makes BuildFormData throw, and no event is raised
        /// for it.
        /// </summary>
        public void Redeem()
        {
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
                throw new Exception("AppIdentifier is empty. Check client/project in Mn_AppInfo.");

            // Both inputs are required. Empty or whitespace-only values throw rather than being
            // reported through OnRejected.
            if (string.IsNullOrWhiteSpace(inputCode))
                throw new Exception("inputCode is empty.");

            if (string.IsNullOrWhiteSpace(playerNickname))
                throw new Exception("playerNickname is empty.");

            // Only the copies that are sent are trimmed, so " Player1 " goes out as "Player1"
            // while the field keeps its spaces.
            string code = inputCode.Trim();
            string nick = playerNickname.Trim();

            WWWForm form = new WWWForm();
            form.AddField("table", tableName);
            form.AddField("app_identifier", appId);
            form.AddField("code", code);
            form.AddField("player_nickname", nick);

            if (sendApiKey)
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

        /// <summary>
        /// Branches on the parsed status so that exactly one redeem event fires per successful
        /// reply.
        /// </summary>
        protected override void OnSuccessResponse(PhpResponse baseResp)
        {
            PhpResponse resp = TryParseTicketsResponse(_lastRawJson, baseResp);

            string st = resp.status ?? string.Empty;
            string msg = resp.message ?? string.Empty;

            switch (st)
            {
                case "ok":
                    // Passes whatever reward_key the parsed reply holds, which tells listeners
                    // what the code grants.
                    OnRedeemed?.Invoke(resp.reward_key);
                    break;
                case "already_redeemed":
                    OnAlreadyRedeemed?.Invoke();
                    break;
                case "not_found":
                    OnNotFound?.Invoke();
                    break;
                // Any other status, including the "error" of a missing or unparsable reply when no
                // base response exists, is reported as "status: message".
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
        /// Uses the base status and message as a fallback, or "error" and "No response." when the
        /// base is null. The fallback applies to empty text, invalid JSON, a null parse result or a
        /// blank status.
        /// </summary>
        private static PhpResponse TryParseTicketsResponse(string rawJson, PhpResponse fallback)
        {
            PhpResponse fallbackResponse = new PhpResponse
            {
                status = fallback != null ? fallback.status : "error",
                message = fallback != null ? fallback.message : "No response."
            };

            if (string.IsNullOrWhiteSpace(rawJson))
                return fallbackResponse;

            try
            {
                PhpResponse parsed = JsonUtility.FromJson<PhpResponse>(rawJson);
                if (parsed == null)
                    return fallbackResponse;

                // Status and message are taken from the fallback together, so the pair stays
                // matched.
                if (string.IsNullOrWhiteSpace(parsed.status))
                {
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
