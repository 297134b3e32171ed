/*
 * Looks up the long URL behind a short-link token on a server and reports it through UnityEvents.
 * The trimmed token is sent as a single form field, and the reply is parsed into _last. The
 * success callback then reads _last, so it depends on the raw-JSON callback having run first for
 * the same reply. A parse failure, a non-success status or a request failure each raise
 * OnErrorMessage with the server's message or a fixed fallback.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UIModule.QrGenerator
{
    public sealed class Mn_PhpResolveShortLink : Mn_PhpOperationBase
    {
        [Header("Input")]
        [SerializeField] private string token;

        [Header("Output")]
        public UnityEvent<string> OnLongUrl;
        public UnityEvent<string> OnErrorMessage;

        private ResolveDto _last;

        public void SetToken(string t)
        {
            token = t;
        }

        protected override WWWForm BuildFormData()
        {
            // A blank token is rejected before any request is made, so the base class sees the
            // exception rather than an empty lookup.
            if (string.IsNullOrWhiteSpace(token))
                throw new Exception("token is null/empty.");

            WWWForm f = new WWWForm();
            f.AddField("token", token.Trim());
            return f;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        protected override void OnRawJsonReceived(string jsonResponse)
        {
            // Cleared on every reply, so a failed parse yields null instead of stale data from an
            // earlier lookup.
            _last = null;
            if (string.IsNullOrEmpty(jsonResponse))
                return;

            try { _last = JsonUtility.FromJson<ResolveDto>(jsonResponse); }
            catch { _last = null; }
        }

        protected override void OnSuccessResponse(PhpResponse response)
        {
            if (_last == null)
            {
                OnErrorMessage?.Invoke("ResolveShortLink: invalid/unknown JSON.");
                return;
            }

            if (!string.Equals(_last.status, "success", StringComparison.OrdinalIgnoreCase))
            {
                // An empty server message is replaced by a generic text, so listeners never
                // receive an empty error string.
                OnErrorMessage?.Invoke(string.IsNullOrEmpty(_last.message)
                    ? "ResolveShortLink: error."
                    : _last.message);
                return;
            }

            // Unlike the short-link creator, a success without long_url is not treated as an
            // error, and OnLongUrl receives an empty string.
            OnLongUrl?.Invoke(_last.long_url ?? string.Empty);
        }

        protected override void OnFailureResponse(PhpResponse response)
        {
            OnErrorMessage?.Invoke(response != null ? response.message : "ResolveShortLink: request failed.");
        }

        [Serializable]
        private class ResolveDto
        {
            public string status;
            public string message;
            public string long_url;
        }
    }
}
