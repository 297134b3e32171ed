using System;

namespace TALLELIX.Api.PhpConnectionSystem
{
    /// <summary>
    /// Common fields of the PHP backend's JSON replies; each script fills only the ones it knows,
    /// the others stay null.
    /// </summary>
    [Serializable]
    public class PhpResponse
    {
        public string status;
        public string message;
        public string code;
        public string app_identifier;
        public string reward_key;
        public string redeemed_at;
        public string redeemed_by_nickname;
    }
}
