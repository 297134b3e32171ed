/*
 * Asks a PHP endpoint to reset a user's password by a trimmed identifier and, when the reply
 * carries a temporary password, emails it through a Mn_PhpMailSender using a configurable subject
 * and body template. SetIdentifier comes first, then ResetPassword runs the inherited Execute.
 * BuildFormData sends only identifier and tableName, and ExecuteOperation passes the form to
 * SendRequest. OnRawJsonReceived parses the reply, copies email and nickname into
 * SO_UserCredentials when an asset is assigned, and calls SendResetPasswordEmail. Failures end
 * quietly and log only when debugMode is on.
 */
using System;
using TALLELIX.Api.EmailSender;
using TALLELIX.Api.PhpConnectionSystem;
using UnityEngine;

namespace TALLELIX.API.UserCredentialSystem
{
    /// <summary>
    /// Manages identifier (UI input) for resetting the user's password.
    /// </summary>
    /// <remarks>
    /// Raison d'être:
    ///-Allows you to inject a nickname OR an email address for the
    ///forgotten password operation.
    ///- Does NOT store identifies in the SO:
    ///  maintains an internal value that is sent only on the operation.
    /// </remarks>
    [DisallowMultipleComponent]
    public sealed class Mn_ResetPassword : Mn_PhpOperationBase
    {
        /// <summary>
        /// Not required by BuildFormData; it is written only after a successful reply and serves as
        /// the fallback source of the recipient email.
        /// </summary>
        [Header("Shared User Data (OPTIONAL - for filling email/nickname)")] 
        [SerializeField] private SO_UserCredentials userCredentialsSo;

        [Header("Identifier (NOT stored in SO)")] 
        [SerializeField]
        private string identifier;

        /// <summary>
        /// Without it, a successful reply still updates the asset, but no email is sent.
        /// </summary>
        [Header("Email Sender")] 
        [SerializeField] private Mn_PhpMailSender mailSender;

        [Header("Email Template")]
        [SerializeField]
        private string resetMailSubject = "Reset della tua password";

        /// <summary>
        /// {NICKNAME} and {TEMP_PASSWORD} are replaced literally, every occurrence of each; any
        /// other braces stay as typed.
        /// </summary>
        [SerializeField] 
        [TextArea]
        private string resetMailBodyTemplate =
            "Ciao {NICKNAME},\n\n" +
            "abbiamo generato per te una nuova password temporanea:\n\n" +
            "    {TEMP_PASSWORD}\n\n" +
            "Ti consigliamo di accedere e cambiarla il prima possibile.\n\n" +
            "Un saluto,\nIl team";
        
        #region Public API

        /// <summary>
        /// Imposta l'identificatore (nickname o email) da usare per il reset.
        /// </summary>
        public void SetIdentifier(string value)
        {
            // Null becomes empty and whitespace is trimmed; a blank result makes BuildFormData
            // throw.
            identifier = (value ?? string.Empty).Trim();
        }

        public void ResetPassword() => Execute();

        #endregion

        #region Operation Implementation

        /// <summary>
        /// There is no asset check here, so a request can go out with only tableName and identifier
        /// set.
        /// </summary>
        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_ResetPassword] tableName is empty.");

            if (string.IsNullOrWhiteSpace(identifier))
                throw new Exception("[Mn_ResetPassword] identifier is empty. Inject it via SetIdentifier().");

            var form = new WWWForm();
            form.AddField("identifier", identifier);
            form.AddField("tableName", tableName);

            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        protected override void OnRawJsonReceived(string jsonResponse)
        {
            base.OnRawJsonReceived(jsonResponse);

            if (debugMode)
                Debug.Log($"[Mn_ResetPassword] OnRawJsonReceived ({jsonResponse?.Length ?? 0} chars)", this);

            // Blank replies are dropped before parsing, with no log beyond the length line above.
            if (string.IsNullOrWhiteSpace(jsonResponse))
                return;

            // --- JSON SAFE PARSING ---
            ResetPasswordJson parsed;

            try
            {
                parsed = JsonUtility.FromJson<ResetPasswordJson>(jsonResponse);
            }
            catch (Exception ex)
            {
                if (debugMode)
                    Debug.LogError("[Mn_ResetPassword] JSON parse error: " + ex, this);
                
                return;
            }

            // A null or unsuccessful reply ends handling with no email, no asset change and no
            // log.
            if (parsed == null || !parsed.success)
                return;

            // --- Optional: fill email/nickname first ---
            if (userCredentialsSo != null)
            {
                // Only non-blank values are written, and this happens even when no temporary
                // password follows.
                if (!string.IsNullOrWhiteSpace(parsed.email))
                    userCredentialsSo.ChangeEmail(parsed.email);

                if (!string.IsNullOrWhiteSpace(parsed.nickname))
                    userCredentialsSo.ChangeNickname(parsed.nickname);
            }

            // Without a temporary password there is nothing to mail, so the asset update above is
            // the only effect.
            if (string.IsNullOrEmpty(parsed.temporaryPassword))
                return;

            // --- BUILD EMAIL MESSAGE ---
            SendResetPasswordEmail(parsed);
        }

        // Internal JSON structure (used only here)
        [Serializable]
        private class ResetPasswordJson
        {
            public bool success;
            public string message;
            public string temporaryPassword;
            public int userId;
            public string email;
            public string nickname;
        }

        /// <summary>
        /// Sends the temporary password received from the server via e-mail.
        /// </summary>
        private void SendResetPasswordEmail(ResetPasswordJson data)
        {
            // Checked first, so a missing sender stops the send before recipient or body is worked
            // out.
            if (mailSender == null)
            {
                if (debugMode)
                    Debug.LogWarning("[Mn_ResetPassword] mailSender not assigned.", this);

                return;
            }

            // Recipient takes priority: data.email > SO email
            string recipient =
                !string.IsNullOrWhiteSpace(data.email)
                    ? data.email
                    : (userCredentialsSo != null ? userCredentialsSo.userCredentials.email : string.Empty);

            // If the reply's email is blank and the asset holds an email, the mail goes to the
            // asset's address; if both are blank, nothing is sent.
            if (string.IsNullOrWhiteSpace(recipient))
            {
                if (debugMode)
                    Debug.LogWarning("[Mn_ResetPassword] Recipient empty.", this);

                return;
            }

            // NICKNAME
            string nicknameForDisplay =
                !string.IsNullOrWhiteSpace(data.nickname)
                    ? data.nickname
                    : !string.IsNullOrWhiteSpace(recipient)
                        ? recipient
                        : "User";

            // Replace template placeholders
            string message = resetMailBodyTemplate
                .Replace("{NICKNAME}", nicknameForDisplay)
                .Replace("{TEMP_PASSWORD}", data.temporaryPassword);

            // Fill mail sender
            mailSender.SetRecipientEmail(recipient);
            // The sender gets recipient, subject and body before SendEmail. The greeting uses the
            // reply's nickname, or the recipient address when the nickname is blank.
            mailSender.SetEmailSubject(resetMailSubject);
            mailSender.SetEmailBody(message);

            if (debugMode)
                Debug.Log($"[Mn_ResetPassword] Sending reset mail to: {recipient}", this);

            // Called once per successful reply that carries a temporary password; its outcome is
            // not checked here.
            mailSender.SendEmail();
        }

        #endregion
    }
}
