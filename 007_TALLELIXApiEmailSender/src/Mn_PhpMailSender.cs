/*
 * Collects email fields, set in the Inspector or through the setters, and turns them into a
 * WWWForm for a PHP request through the Mn_PhpOperationBase overrides. BuildFormData checks the
 * required fields and adds the text fields, an optional signature URL and an optional attachment
 * read from disk, and ExecuteOperation passes the finished form to SendRequest.
 */
using System;
using System.IO;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.UtilitySystems.CopyPasteSystem;
using UnityEngine;
using UnityEngine.Networking;


namespace TALLELIX.Api.EmailSender
{

    public class Mn_PhpMailSender : Mn_PhpOperationBase
    {
        [Header("Mail Data")]
        [SerializeField]
        public string senderEmail;

        [SerializeField]
        public string senderPassword;

        [SerializeField]
        public string recipientEmail;

        [SerializeField]
        public string emailSubject;

        [SerializeField, TextArea]
        public string emailBody;

        [Header("Optional")]
        [SerializeField,CopyPaste]
        public string attachmentPath;

        [SerializeField,CopyPaste]
        public string signatureUrl;

        public void SetSenderEmail(string email)
        {
            senderEmail = email;
        }

        public void SetRecipientEmail(string email)
        {
            recipientEmail = email;
        }

        public void SetEmailSubject(string subject)
        {
            emailSubject = subject;
        }

        public void SetEmailBody(string body)
        {
            emailBody = body;
        }

        public void SetAttachmentPath(string path)
        {
            attachmentPath = path;
        }

        public void SetSignatureUrl(string url)
        {
            signatureUrl = url;
        }

        [ContextMenu("Send Email")]
        public void SendEmail()
        {
            Execute();
        }

        protected override WWWForm BuildFormData()
        {
            // The checks run in field order, so the first empty field throws and stops the build;
            // a value of only spaces counts as empty.
            if (string.IsNullOrWhiteSpace(senderEmail))
                throw new Exception("senderEmail is empty.");

            if (string.IsNullOrWhiteSpace(senderPassword))
                throw new Exception("senderPassword is empty.");

            if (string.IsNullOrWhiteSpace(recipientEmail))
                throw new Exception("recipientEmail is empty.");

            if (string.IsNullOrWhiteSpace(emailSubject))
                throw new Exception("emailSubject is empty.");

            if (string.IsNullOrWhiteSpace(emailBody))
                throw new Exception("emailBody is empty.");

            WWWForm form = new WWWForm();
            form.AddField("sender_email", senderEmail);
            form.AddField("sender_password", senderPassword);
            form.AddField("recipient_email", recipientEmail);
            form.AddField("subject", emailSubject);
            form.AddField("body", emailBody);

            // This test uses IsNullOrEmpty, so a signature URL of only spaces still reaches the
            // resolver; the field is left out only when the value or its resolved form is empty.
            if (!string.IsNullOrEmpty(signatureUrl))
            {
                string resolvedSignatureUrl = ResolveMaybeManagedUrl(signatureUrl);

                if (!string.IsNullOrEmpty(resolvedSignatureUrl))
                {
                    form.AddField("signature_url", resolvedSignatureUrl);
                }
            }

            // A path that is set but points to no file is skipped without an error, and the email
            // is sent without an attachment.
            if (!string.IsNullOrEmpty(attachmentPath) && File.Exists(attachmentPath))
            {
                // The whole file is read into memory, and only its file name, such as "report.pdf"
                // from a full path, goes with the upload.
                byte[] fileBytes = File.ReadAllBytes(attachmentPath);
                form.AddBinaryData(
                    "attachment",
                    fileBytes,
                    Path.GetFileName(attachmentPath),
                    "application/octet-stream"
                );
            }

            return form;
        }
        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        private static string ResolveMaybeManagedUrl(string value)
        {
            if (Uri.IsWellFormedUriString(value, UriKind.Absolute))
                return value;

            if (Mn_PhpManager.Instance != null)
                return Mn_PhpManager.Instance.GetPhpFileUrl(value);

            // With no Mn_PhpManager instance, a relative value is returned unchanged.
            return value;
        }
    }
}
