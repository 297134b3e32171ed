// Stand-in of the PHP ticket scripts (part 010): codes per table and app identifier, created, redeemed once, deleted.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    static class TicketScripts
    {
        public static void Map(WebApplication app, TableStore tables)
        {
            app.MapPost("/php/tickets/create.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                object reply = Missing(f, "table", "app_identifier", "code", "reward_key");
                if (reply == null)
                    lock (tables.Sync)
                    {
                        string table = f("table"), app = f("app_identifier"), code = f("code");
                        if (tables.Find(table, r => r.GetValueOrDefault("app_identifier") == app && r.GetValueOrDefault("code") == code) != null)
                            reply = new { status = "duplicate", message = "Code already exists", code };
                        else
                        {
                            tables.Insert(table, ("app_identifier", app), ("code", code), ("reward_key", f("reward_key")),
                                ("generated_at", f("generated_at")), ("redeemed_at", ""), ("redeemed_by_nickname", ""));
                            reply = new { status = "ok", message = "Ticket created", code, app_identifier = app, reward_key = f("reward_key") };
                        }
                    }
                await StubServer.Json(ctx, reply);
            });

            app.MapPost("/php/tickets/redeem.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                object reply = Missing(f, "table", "app_identifier", "code", "player_nickname");
                if (reply == null)
                    lock (tables.Sync)
                    {
                        string app = f("app_identifier"), code = f("code");
                        var row = tables.Find(f("table"), r => r.GetValueOrDefault("app_identifier") == app && r.GetValueOrDefault("code") == code);
                        if (row == null)
                            reply = new { status = "not_found", message = "Code not found", code };
                        else if (row["redeemed_at"].Length > 0)
                            reply = new { status = "already_redeemed", message = "Code already redeemed", code, redeemed_at = row["redeemed_at"], redeemed_by_nickname = row["redeemed_by_nickname"] };
                        else
                        {
                            row["redeemed_at"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                            row["redeemed_by_nickname"] = f("player_nickname");
                            reply = new { status = "ok", message = "Ticket redeemed", code, app_identifier = app, reward_key = row["reward_key"], redeemed_at = row["redeemed_at"], redeemed_by_nickname = row["redeemed_by_nickname"] };
                        }
                    }
                await StubServer.Json(ctx, reply);
            });

            app.MapPost("/php/tickets/delete.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                object reply = Missing(f, "table", "app_identifier", "code");
                if (reply == null)
                    lock (tables.Sync)
                    {
                        string app = f("app_identifier"), code = f("code");
                        var row = tables.Find(f("table"), r => r.GetValueOrDefault("app_identifier") == app && r.GetValueOrDefault("code") == code);
                        if (row == null) reply = new { status = "not_found", message = "Code not found", code };
                        else
                        {
                            tables.Rows(f("table")).Remove(row);
                            reply = new { status = "ok", message = "Ticket deleted", code };
                        }
                    }
                await StubServer.Json(ctx, reply);
            });
        }

        /// <summary>An error reply naming the first empty field, or null when all are there.</summary>
        internal static object Missing(Func<string, string> f, params string[] fields)
        {
            string missing = fields.FirstOrDefault(n => f(n).Length == 0);
            return missing == null ? null : new { status = "error", message = missing + " is missing" };
        }
    }
}
