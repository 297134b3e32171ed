/*
 * Requests a short link from a server for one long URL and a lifetime in seconds, then reports the
 * result through UnityEvents. BuildFormData turns the serialized inputs into form fields, and
 * ExecuteOperation sends them through the base class. OnRawJsonReceived parses the reply into
 * _last, which OnSuccessResponse then checks. This means the raw-JSON callback must run for a
 * reply before the success callback reads it. Any bad or failed reply ends in OnErrorMessage, and
 * only a success with a non-blank short_url raises OnToken and then OnShortUrl.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UIModule.QrGenerator
{
    public sealed class Mn_PhpCreateShortLink : Mn_PhpOperationBase
    {
        [Header("Input")]
        [SerializeField] private string longUrl;
        /// <summary>
        /// Min only limits edits made in the Inspector, so BuildFormData applies the same 30-second
        /// floor again for values set any other way.
        /// </summary>
        [SerializeField, Min(30)] private int ttlSeconds = 3600;

        [Header("Output")]
        public UnityEvent<string> OnToken;
        public UnityEvent<string> OnShortUrl;
        public UnityEvent<string> OnErrorMessage;

        private CreateShortLinkDto _last;

        public void SetLongUrl(string url)
        {
            longUrl = url;
        }

        protected override WWWForm BuildFormData()
        {
            // Throwing here stops the request before anything is sent when no URL has been set.
            if (string.IsNullOrWhiteSpace(longUrl))
                throw new Exception("longUrl is null/empty.");

            WWWForm f = new WWWForm();
            f.AddField("long_url", longUrl.Trim());
            // A stored value of 10 is sent as 30, while 3600 is sent unchanged.
            f.AddField("ttl_seconds", Mathf.Max(30, ttlSeconds));
            return f;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        protected override void OnRawJsonReceived(string jsonResponse)
        {
            // Reset first so that an empty or unparseable reply never leaves the previous
            // response's data to be read as the current one.
            _last = null;
            if (string.IsNullOrEmpty(jsonResponse))
                return;

            try { _last = JsonUtility.FromJson<CreateShortLinkDto>(jsonResponse); }
            catch { _last = null; }
        }

        protected override void OnSuccessResponse(PhpResponse response)
        {
            if (_last == null)
            {
                OnErrorMessage?.Invoke("CreateShortLink: invalid/unknown JSON.");
                return;
            }

            // Fields missing from the JSON stay null, and a null status fails this
            // case-insensitive comparison, so it is reported as an error.
            if (!string.Equals(_last.status, "success", StringComparison.OrdinalIgnoreCase))
            {
                OnErrorMessage?.Invoke(string.IsNullOrEmpty(_last.message)
                    ? "CreateShortLink: error."
                    : _last.message);
                return;
            }

            if (string.IsNullOrWhiteSpace(_last.short_url))
            {
                OnErrorMessage?.Invoke("CreateShortLink: short_url missing.");
                return;
            }

            // A success that lacks a token still raises OnToken, with an empty string, so
            // listeners always receive both events in this order.
            OnToken?.Invoke(_last.token ?? string.Empty);
            OnShortUrl?.Invoke(_last.short_url);
        }

        protected override void OnFailureResponse(PhpResponse response)
        {
            OnErrorMessage?.Invoke(response != null ? response.message : "CreateShortLink: request failed.");
        }

        /// <summary>
        /// Field names match the JSON keys exactly, because JsonUtility maps them by name.
        /// </summary>
        [Serializable]
        private class CreateShortLinkDto
        {
            public string status;
            public string message;
            public string token;
            public string short_url;
        }
    }
}
