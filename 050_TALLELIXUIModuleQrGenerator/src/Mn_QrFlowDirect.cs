#region Usings
using System;
using UnityEngine;
#endregion

namespace TALLELIX.UIModule.QrGenerator
{
    /// <summary>
    /// Face "Direct":
    /// finalUrl == longUrl generata da QrLinkBuilder + baseUrl
    /// - Niente PHP
    /// - Niente short-link
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Mn_QrFlowDirect : Mn_QrFlowBase
    {
        /// <summary>
        /// Resolves synchronously: one of the callbacks runs before this method returns.
        /// </summary>
        protected override void ResolveFinalUrl(string longUrl, Action<string> onSuccess, Action<string> onError)
        {
            if (string.IsNullOrWhiteSpace(longUrl))
            {
                onError?.Invoke("longUrl is empty.");
                return;
            }

            onSuccess?.Invoke(longUrl.Trim());
        }
    }
}
