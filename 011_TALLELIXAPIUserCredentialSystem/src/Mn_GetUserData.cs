/*
 * Fetches a user's email, nickname and password from a PHP endpoint by a trimmed identifier, and
 * copies the non-blank values into the shared SO_UserCredentials asset. Callers set the identifier
 * with SetIdentifier, then call GetUserData, which hands off to the inherited Execute.
 * BuildFormData validates the setup and packs identifier and tableName, ExecuteOperation passes
 * the form to SendRequest, and OnRawJsonReceived parses the reply. Success raises
 * OnGetUserDataSuccess, the exact message "User not found" raises OnGetUserDataUserNotFound, and
 * any other failure only logs when debugMode is on.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.API.UserCredentialSystem
{
    /// <summary>
    /// Scarica dal DB i dati dell'utente (nickname/email/password)
    /// per l'identificatore corrente e li salva in SO_UserCredentials.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Mn_GetUserData : Mn_PhpOperationBase
    {
        /// <summary>
        /// The asset written on success; BuildFormData throws if it is unassigned.
        /// </summary>
        [Header("Shared User Data (REQUIRED)")]
        [SerializeField] private SO_UserCredentials userCredentialsSo;

        /// <summary>
        /// Held only on this component: the reply's nickname and email, not this value, are what
        /// reach the asset.
        /// </summary>
        [Header("Identifier (NOT stored in SO)")]
        [SerializeField] private string identifier;

        /// <summary>
        /// Both events carry no arguments, so the fetched values are available only through the
        /// asset.
        /// </summary>
        [Header("Get User Data Events")]
        [SerializeField] public UnityEvent OnGetUserDataSuccess;
        [SerializeField] public UnityEvent OnGetUserDataUserNotFound;

        #region Public API

        /// <summary>
        /// Imposta l'identificatore (nickname o email) da usare per il recupero dei dati.
        /// </summary>
        public void SetIdentifier(string value)
        {
            // Null becomes empty and surrounding whitespace is removed, so "  player1 " is sent as
            // "player1"; a value that is still blank makes BuildFormData throw.
            identifier = (value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Avvia la richiesta al PHP.
        /// </summary>
        public void GetUserData() => Execute();

        #endregion

        #region Operation Implementation

        /// <summary>
        /// Each check throws instead of returning, so an incomplete setup never produces a form; a
        /// missing asset is reported before a missing tableName or identifier.
        /// </summary>
        protected override WWWForm BuildFormData()
        {
            if (userCredentialsSo == null)
                throw new Exception("[Mn_GetUserData] userCredentialsSo is null.");

            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_GetUserData] tableName is empty.");

            if (string.IsNullOrWhiteSpace(identifier))
                throw new Exception("[Mn_GetUserData] identifier is empty. Inject it via SetIdentifier().");

            var form = new WWWForm();
            form.AddField("identifier", identifier);
            form.AddField("tableName", tableName);

            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        // ---------------------------------------------------------
        // JSON RESPONSE HANDLING
        // ---------------------------------------------------------
        [Serializable]
        private class GetUserDataResponse
        {
            /// <summary>
            /// JsonUtility matches JSON keys to these field names exactly; keys absent from the
            /// reply keep their defaults (false, null, 0).
            /// </summary>
            public bool success;
            public string message;
            public int userId;
            public string email;
            public string nickname;
            public string password;
        }

        protected override void OnRawJsonReceived(string json)
        {
            // The base handler runs first, before any parsing here.
            base.OnRawJsonReceived(json);

            // Logs only the length of the reply, not its contents.
            if (debugMode)
                Debug.Log($"[Mn_GetUserData] Raw JSON received ({json?.Length ?? 0} chars)", this);

            GetUserDataResponse response;

            // A malformed reply is logged when debugMode is on and then dropped: no event fires
            // and the asset stays unchanged.
            try
            {
                response = JsonUtility.FromJson<GetUserDataResponse>(json);
            }
            catch (Exception ex)
            {
                if (debugMode)
                    Debug.LogError("[Mn_GetUserData] JSON Parse Error: " + ex, this);

                return;
            }

            // A null result also ends handling with no event.
            if (response == null)
                return;

            if (response.success)
            {
                if (userCredentialsSo != null)
                {
                    // Blank fields are skipped, so a partial reply leaves the matching asset
                    // values as they were; a reply carrying only a nickname changes just the
                    // nickname.
                    if (!string.IsNullOrWhiteSpace(response.email))
                        userCredentialsSo.ChangeEmail(response.email);
                    if (!string.IsNullOrWhiteSpace(response.nickname))
                        userCredentialsSo.ChangeNickname(response.nickname);
                    if (!string.IsNullOrWhiteSpace(response.password))
                        userCredentialsSo.ChangePassword(response.password);
                }

                if (debugMode)
                    Debug.Log($"[Mn_GetUserData] User data retrieved successfully → {response.nickname}", this);

                OnGetUserDataSuccess?.Invoke();
            }
            else
            {
                string msg = response.message ?? string.Empty;

                // The comparison is exact and case-sensitive, so "user not found" falls to the
                // generic branch and fires no event.
                if (msg == "User not found")
                {
                    if (debugMode) 
                        Debug.Log("[Mn_GetUserData] User not found", this);

                    OnGetUserDataUserNotFound?.Invoke();
                }
                else
                {
                    if (debugMode) 
                        Debug.LogWarning("[Mn_GetUserData] Generic error: " + msg, this);
                }
            }
        }

        #endregion
    }
}
