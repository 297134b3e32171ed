// Stand-in of the PHP app-stats scripts (part 060): play times, counters and custom actions per table and client_project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    static class StatsScripts
    {
        sealed class Stats
        {
            public int id;
            public readonly List<(long ms, float seconds)> playTimes = new List<(long, float)>();
            public readonly Dictionary<string, List<(long ms, string nickname)>> counters = new Dictionary<string, List<(long, string)>>
            {
                ["players_total"] = new List<(long, string)>(), ["total_games"] = new List<(long, string)>(), ["render_clicks"] = new List<(long, string)>()
            };
            public readonly Dictionary<string, List<(long ms, int value, string nickname)>> actions = new Dictionary<string, List<(long, int, string)>>();
        }

        public static void Map(WebApplication app)
        {
            var all = new Dictionary<(string table, string project), Stats>();
            Stats Of(Func<string, string> f)
            {
                var key = (f("table"), f("client_project"));
                if (!all.TryGetValue(key, out var s)) all[key] = s = new Stats { id = all.Count + 1 };
                return s;
            }

            StubServer.Script(app, "/php/stats/add_time.php", all, (f, ctx) =>
            {
                if (TicketScripts.Missing(f, "client_project", "table", "time") is object error) return error;
                if (!float.TryParse(f("time"), NumberStyles.Float, CultureInfo.InvariantCulture, out float t)) return new { status = "error", message = "time is not a number" };
                Of(f).playTimes.Add((StubServer.UnixMs(), t));
                return new { status = "success", message = "Time added" };
            });

            StubServer.Script(app, "/php/stats/counter.php", all, (f, ctx) =>
            {
                if (TicketScripts.Missing(f, "client_project", "table", "counter") is object error) return error;
                if (!Of(f).counters.TryGetValue(f("counter"), out var list)) return new { status = "error", message = "Unknown counter " + f("counter") };
                list.Add((StubServer.UnixMs(), f("nickname")));
                return new { status = "success", message = "Counter incremented" };
            });

            StubServer.Script(app, "/php/stats/custom_action.php", all, (f, ctx) =>
            {
                if (TicketScripts.Missing(f, "client_project", "table", "action_name", "value") is object error) return error;
                if (!int.TryParse(f("value"), out int value)) return new { status = "error", message = "value is not an integer" };
                var actions = Of(f).actions;
                if (!actions.TryGetValue(f("action_name"), out var list)) actions[f("action_name")] = list = new List<(long, int, string)>();
                list.Add((StubServer.UnixMs(), value, f("nickname")));
                return new { status = "success", message = "Action recorded" };
            });

            StubServer.Script(app, "/php/stats/download.php", all, (f, ctx) =>
            {
                if (!all.TryGetValue((f("table"), f("client_project")), out var s)) return new { status = "error", message = "No stats for " + f("client_project") };
                return new
                {
                    status = "success", message = "Stats of " + f("client_project"), s.id, clientProject = f("client_project"),
                    playTimes = Series(s.playTimes.Select(p => (p.ms, (object)p.seconds))),
                    playerLogins = Series(s.counters["players_total"].Select(p => (p.ms, (object)p.nickname))),
                    gamesPlayed = Series(s.counters["total_games"].Select(p => (p.ms, (object)p.nickname))),
                    renderClicks = Series(s.counters["render_clicks"].Select(p => (p.ms, (object)p.nickname))),
                    playersTotal = s.counters["players_total"].Count,
                    totalGames = s.counters["total_games"].Count,
                    renderClicksTotal = s.counters["render_clicks"].Count,
                    averageTime = s.playTimes.Count == 0 ? 0f : s.playTimes.Average(p => p.seconds),
                    customActions = new
                    {
                        list = s.actions.Select(a => new
                        {
                            key = a.Key,
                            value = new { total = a.Value.Sum(e => e.value), events = Series(a.Value.Select(e => (e.ms, (object)new { e.value, e.nickname }))) }
                        }).ToArray()
                    }
                };
            });
        }

        /// <summary>{"list":[{"key":"unix ms","value":...}]}, the shape of the toolkit's S_Dictionary.</summary>
        static object Series(IEnumerable<(long ms, object value)> items) =>
            new { list = items.Select(i => new { key = i.ms.ToString(CultureInfo.InvariantCulture), i.value }).ToArray() };
    }
}
