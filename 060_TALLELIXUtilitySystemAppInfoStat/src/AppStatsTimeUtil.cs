using System;
using System.Globalization;
using TALLELIX.UtilitySystems.TimeOnlineSystem;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// Turns the Unix-millisecond keys of the stats reply into S_TimeAPIResponse keys (UTC).
    /// </summary>
    public static class AppStatsTimeUtil
    {
        /// <summary>
        /// True for a non-negative whole number, e.g. "1700000000000"; surrounding spaces are allowed.
        /// </summary>
        public static bool TryParseUnixMs(string raw, out long ms)
        {
            ms = 0;
            return !string.IsNullOrWhiteSpace(raw)
                && long.TryParse(raw.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ms)
                && ms <= DateTimeOffset.MaxValue.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// The key itself when it is free, else the first free key one millisecond later, two later...
        /// </summary>
        public static S_TimeAPIResponse MakeUnique(S_TimeAPIResponse key, Func<S_TimeAPIResponse, bool> exists)
        {
            long ms = key.GetUnixTimeMilliseconds();
            while (exists(key))
                key = S_TimeAPIResponse.FromUnixMilliseconds(++ms);
            return key;
        }
    }
}
