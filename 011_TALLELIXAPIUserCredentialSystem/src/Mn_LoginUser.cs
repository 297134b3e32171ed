/*
 * Sends a login attempt made of a trimmed identifier and the password already held in the shared
 * SO_UserCredentials asset, then routes the PHP reply to one of three UnityEvents. SetIdentifier
 * must be called, and the asset's password filled, before LoginUser runs the inherited Execute.
 * BuildFormData validates and builds the form, ExecuteOperation hands it to SendRequest, and
 * OnRawJsonReceived parses the answer. On success the reply's email and nickname replace the
 * asset's values, while the password is left as it was.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.API.UserCredentialSystem
{
    /// <summary>
    /// Component that attempts a login using an identifier
    /// (nickname or e-mail address) plus a password.
    /// Only the password is stored in SO_UserCredentials.
    ///  The identifier is kept in a serialized field.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Mn_LoginUser : Mn_PhpOperationBase
    {
        /// <summary>
        /// Source of the password that is sent, and target of email and nickname on success;
        /// BuildFormData throws if it is unassigned.
        /// </summary>
        [Header("Shared User Data (REQUIRED)")] 
        [SerializeField]
        private SO_UserCredentials userCredentialsSo;

        [Header("Identifier (NOT stored in SO)")] 
        [SerializeField]
        private string identifier;

        /// <summary>
        /// At most one of the three fires per reply: success, "Wrong password" or "User not found";
        /// other failures and parse errors fire none.
        /// </summary>
        [Header("Login Events")] 
        [SerializeField]
        public UnityEvent OnLoginSuccess;

        [SerializeField]
        public UnityEvent OnLoginWrongPassword;

        [SerializeField]
        public UnityEvent OnLoginUserNotFound;

        #region Public API

        /// <summary>
        /// Inject nickname or e-mail. Will be used in the login request.
        /// </summary>
        public void SetIdentifier(string value)
        {
            // Null becomes empty and whitespace is trimmed; a blank result makes BuildFormData
            // throw before any request is made.
            identifier = (value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Call this from the UI to start the login process.
        /// </summary>
        public void LoginUser() => Execute();

        #endregion

        #region Operation Implementation

        /// <summary>
        /// Checks run in the order asset, tableName, identifier, password, and the first failure
        /// throws, so no form is built with a blank field.
        /// </summary>
        protected override WWWForm BuildFormData()
        {
            if (userCredentialsSo == null)
                throw new Exception("[Mn_LoginUser] userDataSO is null.");

            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_LoginUser] tableName is empty.");

            if (string.IsNullOrWhiteSpace(identifier))
                throw new Exception("[Mn_LoginUser] identifier is empty. Inject it via SetIdentifier().");

            // Read from the asset when the form is built, so it must already be set, for example
            // through ChangePassword, before LoginUser is called.
            string password = userCredentialsSo.userCredentials.password;

            if (string.IsNullOrWhiteSpace(password))
                throw new Exception("[Mn_LoginUser] SO password is empty.");

            var form = new WWWForm();
            form.AddField("identifier", identifier);
            form.AddField("password", password);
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
        private class LoginResponse
        {
            public bool success;
            public string message;
            public int userId;
            public string email;
            public string nickname;
        }

        protected override void OnRawJsonReceived(string json)
        {
            base.OnRawJsonReceived(json);

            // When debugMode is on, the full raw reply is logged, not just its length.
            if (debugMode)
                Debug.Log($"[Mn_LoginUser] Raw JSON → {json}", this);

            LoginResponse response;

            // A parse failure is logged when debugMode is on and then ends handling with no event.
            try
            {
                response = JsonUtility.FromJson<LoginResponse>(json);
            }
            catch (Exception ex)
            {
                if (debugMode)
                    Debug.LogError("[Mn_LoginUser] JSON Parse Error: " + ex, this);
                
                return;
            }

            // A null result ends handling silently, with no event.
            if (response == null)
                return;

            // Email and nickname are copied only when non-blank; the asset's password is not
            // touched because LoginResponse has no password field.
            if (response.success)
            {
                if (userCredentialsSo != null)
                {
                    if (!string.IsNullOrWhiteSpace(response.email))
                        userCredentialsSo.ChangeEmail(response.email);
                    if (!string.IsNullOrWhiteSpace(response.nickname))
                        userCredentialsSo.ChangeNickname(response.nickname);
                }

                if (debugMode)
                    Debug.Log($"[Mn_LoginUser] LOGIN OK → {response.nickname}", this);

                OnLoginSuccess?.Invoke();
            }
            else
            {
                string msg = response.message ?? string.Empty;

                // Both messages are matched exactly and case-sensitively; any other text,
                // including an empty message, goes to the generic branch.
                if (msg == "Wrong password")
                {
                    if (debugMode)
                        Debug.Log("[Mn_LoginUser] Wrong password", this);

                    OnLoginWrongPassword?.Invoke();
                }
                else if (msg == "User not found")
                {
                    if (debugMode)
                        Debug.Log("[Mn_LoginUser] User not found", this);

                    OnLoginUserNotFound?.Invoke();
                }
                else
                {
                    // Generic failures raise no event, so listeners see nothing unless debugMode
                    // logging is on.
                    if (debugMode)
                        Debug.LogWarning("[Mn_LoginUser] Generic login error: " + msg, this);
                }
            }
        }

        #endregion
    }
}
