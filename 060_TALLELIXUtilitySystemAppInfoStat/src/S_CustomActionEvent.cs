using System;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// One recorded custom action: the value sent with it and the player's nickname.
    /// </summary>
    [Serializable]
    public struct S_CustomActionEvent
    {
        public int value;
        public string nickname;

        /// <summary>
        /// A missing nickname becomes "", so listeners never read null.
        /// </summary>
        public void Normalize()
        {
            nickname ??= string.Empty;
        }
    }
}
