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
        /// The UTC time of a Unix timestamp in milliseconds, with the same fields the time API fills.
        /// </summary>
        public static S_TimeAPIResponse FromUnixMilliseconds(long ms)
        {
            DateTime t = DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
            return new S_TimeAPIResponse
            {
                year = t.Year,
                month = t.Month,
                day = t.Day,
                hour = t.Hour,
                minute = t.Minute,
                seconds = t.Second,
                milliSeconds = t.Millisecond,
                dateTime = t.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                date = t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                time = t.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                timeZone = "UTC",
                dayOfWeek = t.DayOfWeek.ToString(),
                dstActive = false
            };
        }

        /// <summary>
        /// The key itself when it is free, else the first free key one millisecond later, two later...
        /// </summary>
        public static S_TimeAPIResponse MakeUnique(S_TimeAPIResponse key, Func<S_TimeAPIResponse, bool> exists)
        {
            long ms = new DateTimeOffset(key.year, key.month, key.day, key.hour, key.minute, key.seconds, key.milliSeconds, TimeSpan.Zero)
                .ToUnixTimeMilliseconds();
            while (exists(key))
                key = FromUnixMilliseconds(++ms);
            return key;
        }
    }
}
