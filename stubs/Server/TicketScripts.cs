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
            Dictionary<string, string> Ticket(Func<string, string> f) =>
                tables.Find(f("table"), r => r.GetValueOrDefault("app_identifier") == f("app_identifier") && r.GetValueOrDefault("code") == f("code"));

            StubServer.Script(app, "/php/tickets/create.php", tables.Sync, (f, ctx) =>
            {
                string code = f("code");
                if (Missing(f, "table", "app_identifier", "code", "reward_key") is object error) return error;
                if (Ticket(f) != null) return new { status = "duplicate", message = "Code already exists", code };
                tables.Insert(f("table"), ("app_identifier", f("app_identifier")), ("code", code), ("reward_key", f("reward_key")),
                    ("generated_at", f("generated_at")), ("redeemed_at", ""), ("redeemed_by_nickname", ""));
                return new { status = "ok", message = "Ticket created", code, app_identifier = f("app_identifier"), reward_key = f("reward_key") };
            });

            StubServer.Script(app, "/php/tickets/redeem.php", tables.Sync, (f, ctx) =>
            {
                string code = f("code");
                if (Missing(f, "table", "app_identifier", "code", "player_nickname") is object error) return error;
                var row = Ticket(f);
                if (row == null) return new { status = "not_found", message = "Code not found", code };
                if (row["redeemed_at"].Length == 0)
                {
                    row["redeemed_at"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                    row["redeemed_by_nickname"] = f("player_nickname");
                    return new { status = "ok", message = "Ticket redeemed", code, reward_key = row["reward_key"], redeemed_at = row["redeemed_at"], redeemed_by_nickname = row["redeemed_by_nickname"] };
                }
                return new { status = "already_redeemed", message = "Code already redeemed", code, reward_key = row["reward_key"], redeemed_at = row["redeemed_at"], redeemed_by_nickname = row["redeemed_by_nickname"] };
            });

            StubServer.Script(app, "/php/tickets/delete.php", tables.Sync, (f, ctx) =>
            {
                if (Missing(f, "table", "app_identifier", "code") is object error) return error;
                var row = Ticket(f);
                if (row == null) return new { status = "not_found", message = "Code not found", code = f("code") };
                tables.Rows(f("table")).Remove(row);
                return new { status = "ok", message = "Ticket deleted", code = f("code") };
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
