/*
 * Runs the app statistics components against a test server that stores rows in a separate table
 * for each test. The constructor sets a padded client name and a project; the server keys every
 * stat by the client trimmed, with inner spaces as underscores, joined to the project by an
 * underscore. Op makes one component per PHP script, pointed at the server and the table;
 * StatsWhen polls download.php until the JSON meets a condition. Requests finish over later
 * frames, so each test waits on frames before it asserts.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using TALLELIX.UtilitySystem.AppInfoStats;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>
    /// Tests in this xUnit collection share one ServerFixture and do not run in parallel with each
    /// other.
    /// </summary>
    [Collection("server")]
    public class P060_AppStatsTests : EngineTest
    {
        readonly ServerFixture _server;
        /// <summary>
        /// A unique table keeps this test's rows apart from others on the same server.
        /// </summary>
        readonly string _table = ServerFixture.Unique("stats");

        public P060_AppStatsTests(ServerFixture server)
        {
            _server = server;
            Host.Add<Mn_AppInfo>().Set("client", " Acme Games ").Set("project", "Quiz").gameObject.SetActive(true);
        }

        T Op<T>(string script) where T : Component
        {
            var op = Host.Add<T>().Set("phpFileUrl", _server.Url + "/php/stats/" + script).Set("tableName", _table);
            op.gameObject.SetActive(true);
            return op;
        }

        /// <summary>Runs frames until the server's stats for the app identifier satisfy `done`, and returns them.</summary>
        JObject StatsWhen(System.Func<JObject, bool> done)
        {
            JObject stats = null;
            // Each frame posts again and stores the reply in stats, so the value returned is the
            // reply that met the condition; the null-conditional lookups cope with keys not yet
            // present.
            Assert.True(EngineLoop.RunUntil(() => done(stats = _server.Post("/php/stats/download.php",
                ("client_project", "Acme_Games_Quiz"), ("table", _table))), 3000));
            return stats;
        }

        [Fact]
        public void SendTime_AddsTheRoundedTimeUnderTheAppIdentifier()
        {
            var addTime = Op<Mn_AppStatAddTime>("add_time.php");
            // 12.345 is expected to be stored rounded to two decimals, 12.35.
            addTime.SetTime(12.345f);

            addTime.SendTime();

            var stats = StatsWhen(s => s["playTimes"]?["list"].Count() == 1);
            Assert.Equal(12.35f, (float)stats["playTimes"]["list"][0]["value"]);
        }

        [Fact]
        public void Increment_CountsTheChosenCounter_WithTheRuntimeOrFallbackNickname()
        {
            var counter = Op<Mn_AppStatsCounter>("counter.php").Set("fallbackNickname", "Guest");
            // The first increment uses the nickname set at runtime; the second, after
            // ClearNickname, falls back to "Guest".
            counter.SetCounter(E_AppStatCounter.RenderClicks);
            counter.SetNickname("Mario");
            counter.Increment();
            counter.SetCounter(E_AppStatCounter.TotalGames);
            counter.ClearNickname();
            counter.Increment();

            // The two counters summing to 2 shows both requests arrived.
            var stats = StatsWhen(s => (int?)s["renderClicksTotal"] + (int?)s["totalGames"] == 2);
            Assert.Equal("Mario", (string)stats["renderClicks"]["list"].Single()["value"]);
            Assert.Equal("Guest", (string)stats["gamesPlayed"]["list"].Single()["value"]);
            // Neither increment touched the players counter.
            Assert.Equal(0, (int)stats["playersTotal"]);
        }

        [Fact]
        public void Send_RecordsTheCustomActionWithItsValue()
        {
            var action = Op<Mn_AppStatsCustomAction>("custom_action.php");
            // The padded name is expected to be trimmed to "OpenedShop".
            action.SetActionName(" OpenedShop ");
            action.SetValue(3);
            action.Send();
            action.SetValue(4);
            action.Send();

            var stats = StatsWhen(s => s["customActions"]?["list"].FirstOrDefault()?["value"]["events"]["list"].Count() == 2);
            var series = stats["customActions"]["list"].Single();
            Assert.Equal("OpenedShop", (string)series["key"]);
            // Two sends of 3 and 4 under one key add up to 7.
            Assert.Equal(7, (int)series["value"]["total"]);
        }

        [Fact]
        public void Download_FillsTheSoWithSeriesKeyedByUtcTime()
        {
            (string, string) project = ("client_project", "Acme_Games_Quiz"), table = ("table", _table);
            // Writes rows straight to the server: two play times, one player login and one custom
            // action.
            _server.Post("/php/stats/add_time.php", project, table, ("time", "30"));
            _server.Post("/php/stats/add_time.php", project, table, ("time", "60"));
            _server.Post("/php/stats/counter.php", project, table, ("counter", "players_total"), ("nickname", "Mario"));
            _server.Post("/php/stats/custom_action.php", project, table, ("action_name", "OpenedShop"), ("value", "3"), ("nickname", "Mario"));
            // The login key is Unix time in milliseconds, read back to compare with the UTC fields
            // the downloader fills.
            long loginMs = long.Parse((string)_server.Post("/php/stats/download.php", project, table)["playerLogins"]["list"][0]["key"]);
            var so = ScriptableObject.CreateInstance<SO_AppStats>();
            var downloader = Op<Mn_AppStatsDownloader>("download.php").Set("scriptableObject", so);
            S_AppStats? received = null;
            downloader.OnStatsDownloaded = s => received = s;

            downloader.Download();

            Assert.True(EngineLoop.RunUntil(() => received != null, 3000));
            var data = so.data;
            // averageTime is (30 + 60) / 2 = 45; one player login and no games.
            Assert.Equal(("Acme_Games_Quiz", 1, 0, 45f), (data.clientProject, data.playersTotal, data.totalGames, data.averageTime));
            Assert.Equal(new[] { 30f, 60f }, data.playTimes.list.Select(p => p.value));
            var login = data.playerLogins.list.Single();
            var utc = System.DateTimeOffset.FromUnixTimeMilliseconds(loginMs).UtcDateTime;
            Assert.Equal((utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute, utc.Second, utc.Millisecond, "Mario"),
                (login.key.year, login.key.month, login.key.day, login.key.hour, login.key.minute, login.key.seconds, login.key.milliSeconds, login.value));
            var shop = data.customActions["OpenedShop"];
            Assert.Equal((3, 3, "Mario"), (shop.total, shop.events.list.Single().value.value, shop.events.list.Single().value.nickname));
        }
    }
}
