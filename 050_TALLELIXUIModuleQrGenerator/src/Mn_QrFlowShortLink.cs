/*
 * Resolves the long URL by asking a PHP short-link component to create a short URL, waiting for
 * its success or error UnityEvent. Each request adds two listeners and stores the caller's
 * callbacks in fields, and the _waiting flag lets only the first outcome through. Cleanup removes
 * the listeners, and OnResolveCancelled reports an error for a request still pending on timeout or
 * disable.
 */
#region Usings
using System;
using UnityEngine;
using UnityEngine.Events;

using TALLELIX.Api.PhpConnectionSystem;
#endregion

namespace TALLELIX.UIModule.QrGenerator
{
    /// <summary>
    /// Face "ShortLink":
    /// finalUrl == shortUrl restituito dal PHP
    /// - La long URL viene passata a Mn_PhpCreateShortLink
    /// - Il PHP torna OnShortUrl / OnErrorMessage
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Mn_QrFlowShortLink : Mn_QrFlowBase
    {
        #region Inspector

        [HeaderAttribute("ShortLink PHP")]
        [SerializeField] private Mn_PhpCreateShortLink phpCreateShortLink;

        #endregion

        #region Runtime pending await

        /// <summary>
        /// True only between sending a request and its first outcome; the listeners check it so
        /// responses arriving after a timeout or cancel are ignored.
        /// </summary>
        private bool _waiting;
        private Action<string> _onSuccess;
        private Action<string> _onError;

        /// <summary>
        /// The exact delegate instances are kept because RemoveListener only removes the same
        /// delegate that was added.
        /// </summary>
        private UnityAction<string> _okListener;
        private UnityAction<string> _errListener;

        #endregion

        /// <summary>
        /// Fills the short-link reference from children, inactive ones included, when the component
        /// is added or reset in the editor.
        /// </summary>
        private new void Reset()
        {
            if (phpCreateShortLink == null)
                phpCreateShortLink = GetComponentInChildren<Mn_PhpCreateShortLink>(true);
        }

        protected override void ResolveFinalUrl(string longUrl, Action<string> onSuccess, Action<string> onError)
        {
            if (phpCreateShortLink == null)
            {
                onError?.Invoke("Missing phpCreateShortLink.");
                return;
            }
            if (string.IsNullOrWhiteSpace(longUrl))
            {
                onError?.Invoke("longUrl is empty.");
                return;
            }

            // Drops listeners left from an earlier request, so only the newest request can answer.
            Cleanup();

            _onSuccess = onSuccess;
            _onError = onError;
            _waiting = true;

            _okListener = (string s) =>
            {
                if (!_waiting) return;
                Cleanup();

                if (string.IsNullOrWhiteSpace(s))
                {
                    _onError?.Invoke("shortUrl is empty.");
                    return;
                }

                _onSuccess?.Invoke(s.Trim());
            };

            _errListener = (string e) =>
            {
                if (!_waiting) return;
                Cleanup();
                _onError?.Invoke(string.IsNullOrWhiteSpace(e) ? "Unknown PHP error." : e);
            };

            // Listeners are attached before Execute so a response raised synchronously inside
            // Execute is still caught.
            phpCreateShortLink.OnShortUrl.AddListener(_okListener);
            phpCreateShortLink.OnErrorMessage.AddListener(_errListener);

            try
            {
                phpCreateShortLink.SetLongUrl(longUrl.Trim());
                phpCreateShortLink.Execute();
            }
            catch (Exception ex)
            {
                Cleanup();
                _onError?.Invoke("Exception while executing PHP: " + ex.Message);
            }
        }

        /// <summary>
        /// Only a request still in flight is reported as an error; after a completed request
        /// _waiting is false and nothing happens.
        /// </summary>
        protected override void OnResolveCancelled()
        {
            if (_waiting)
            {
                Cleanup();
                _onError?.Invoke("Resolve cancelled (timeout or component disabled).");
            }
        }

        /// <summary>
        /// Clears _waiting first, so every path through the listeners, the exception handler or a
        /// cancel completes the request at most once.
        /// </summary>
        private void Cleanup()
        {
            _waiting = false;

            if (phpCreateShortLink != null)
            {
                if (_okListener != null) phpCreateShortLink.OnShortUrl.RemoveListener(_okListener);
                if (_errListener != null) phpCreateShortLink.OnErrorMessage.RemoveListener(_errListener);
            }

            _okListener = null;
            _errListener = null;
        }
    }
}
