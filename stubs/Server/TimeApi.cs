// Stand-in of the time API (part 068, `https://timeapi.io` reached through UNITY_URL_MAP): the current time in the zone asked for.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    static class TimeApi
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/api/time/current/zone", async ctx =>
            {
                TimeZoneInfo zone = Zone(ctx.Request.Query["timeZone"].ToString());
                if (zone == null) { ctx.Response.StatusCode = 400; await ctx.Response.WriteAsync("Invalid Timezone"); return; }
                DateTime now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone);
                await StubServer.Json(ctx, new
                {
                    year = now.Year, month = now.Month, day = now.Day, hour = now.Hour, minute = now.Minute, seconds = now.Second,
                    milliSeconds = now.Millisecond, dateTime = now.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture),
                    date = now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), time = now.ToString("HH:mm", CultureInfo.InvariantCulture),
                    timeZone = zone.Id, dayOfWeek = now.DayOfWeek.ToString(), dstActive = zone.IsDaylightSavingTime(now)
                });
            });
        }

        /// <summary>"Etc/GMT[+-N]" (POSIX sign: Etc/GMT-2 is two hours ahead of UTC) without the tz database, else a zone it knows; null when unknown.</summary>
        static TimeZoneInfo Zone(string id)
        {
            Match etc = Regex.Match(id, @"^Etc/GMT(?:([+-])(\d{1,2}))?$");
            int hours = etc.Groups[1].Success ? int.Parse(etc.Groups[2].Value) * (etc.Groups[1].Value == "-" ? 1 : -1) : 0;
            try { return etc.Success ? TimeZoneInfo.CreateCustomTimeZone(id, TimeSpan.FromHours(hours), id, id) : TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException || e is ArgumentException) { return null; }
        }
    }
}
