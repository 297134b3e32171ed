// Stand-in of the chat backend (part 048, at the paths of its default URLs): accounts and chats per table, each
// message a row of its chat table (the two people, then the message's id, text, sender, read flag and moment).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    static class ChatScripts
    {
        const string Root = "/games_files/general_files/php/chat_managment/";

        public static void Map(WebApplication app, TableStore tables)
        {
            // Login and the user list name the accounts table `tableName`, register names it `table`.
            string Accounts(Func<string, string> f) => f("tableName").Length > 0 ? f("tableName") : f("table");
            Dictionary<string, string> Account(Func<string, string> f) => tables.Find(Accounts(f), r => r.GetValueOrDefault("userName") == f("userName"));

            StubServer.Script(app, Root + "accounts_managment/register_user.php", tables.Sync, (f, ctx) =>
            {
                if (Accounts(f).Length == 0 || f("userName").Length == 0 || f("password").Length == 0) return "ERROR";
                if (Account(f) != null) return "EXISTS";
                tables.Insert(Accounts(f), ("userName", f("userName")), ("password", f("password")));
                return "SUCCESS";
            });

            StubServer.Script(app, Root + "accounts_managment/verify_user.php", tables.Sync, (f, ctx) =>
                new { match = Account(f)?["password"] == f("password") });

            StubServer.Script(app, Root + "accounts_managment/get_all_users.php", tables.Sync, (f, ctx) =>
                tables.Rows(Accounts(f)).Select(r => r.GetValueOrDefault("userName")).Where(n => n != null).ToArray());

            List<Dictionary<string, string>> Conversation(Func<string, string> f, string a, string b) => tables.Rows(f("table")).Where(r =>
                r.GetValueOrDefault("person1") == a && r.GetValueOrDefault("person2") == b || r.GetValueOrDefault("person1") == b && r.GetValueOrDefault("person2") == a).ToList();
            object Chat(string a, string b, IEnumerable<Dictionary<string, string>> rows) => new
            {
                person1 = a, person2 = b,
                messages = rows.Select(r => new { id = r["messageId"], message = r["message"], senderName = r["senderName"], isRead = r["isRead"] == "1", momentSent = JsonNode.Parse(r["momentSent"]) })
            };

            StubServer.Script(app, Root + "send_message.php", tables.Sync, (f, ctx) =>
            {
                JsonObject m;
                try { m = JsonNode.Parse(f("message_json")) as JsonObject; } catch (JsonException) { m = null; }
                if (m == null || f("table").Length == 0 || f("sender").Length == 0 || f("receiver").Length == 0)
                    return new { status = "error", message = "table, sender, receiver and message_json are needed" };
                tables.Insert(f("table"), ("person1", f("sender")), ("person2", f("receiver")), ("messageId", m["id"]?.ToString() ?? Guid.NewGuid().ToString()),
                    ("message", m["message"]?.ToString() ?? ""), ("senderName", m["senderName"]?.ToString() ?? f("sender")),
                    ("isRead", m["isRead"]?.ToString() == "true" ? "1" : "0"), ("momentSent", m["momentSent"]?.ToJsonString() ?? "{}"));
                return new { status = "success" };
            });

            // Every chat of the user, each with the two people in the order of its first message.
            StubServer.Script(app, Root + "get_all_chats_for_user.php", tables.Sync, (f, ctx) =>
            {
                string me = f("userName");
                var chats = tables.Rows(f("table")).Where(r => r.GetValueOrDefault("person1") == me || r.GetValueOrDefault("person2") == me)
                    .Select(r => r["person1"] == me ? r["person2"] : r["person1"]).Distinct()
                    .Select(other => Conversation(f, me, other)).Select(rows => Chat(rows[0]["person1"], rows[0]["person2"], rows));
                return new { chats = chats.ToArray() };
            });

            StubServer.Script(app, Root + "get_conversation.php", tables.Sync, (f, ctx) =>
                Chat(f("senderName"), f("receiverName"), Conversation(f, f("senderName"), f("receiverName"))));

            // The messages after the first localCount ones.
            StubServer.Script(app, Root + "get_new_messages.php", tables.Sync, (f, ctx) =>
                Chat(f("senderName"), f("receiverName"), Conversation(f, f("senderName"), f("receiverName")).Skip(int.TryParse(f("localCount"), out int n) ? n : 0)));

            // How many messages of the conversation are not among the ids the client has seen.
            StubServer.Script(app, Root + "check_new_messages.php", tables.Sync, (f, ctx) =>
            {
                HashSet<string> seen;
                try { seen = JsonNode.Parse(f("seenIdsJson"))?["ids"]?.AsArray().Select(id => id?.ToString()).ToHashSet(); } catch (JsonException) { seen = null; }
                return Conversation(f, f("senderName"), f("receiverName")).Count(r => seen == null || !seen.Contains(r["messageId"]));
            });

            // True when the sender has messages in the conversation and the receiver has read them all.
            StubServer.Script(app, Root + "check_if_read.php", tables.Sync, (f, ctx) =>
            {
                var sent = Conversation(f, f("senderName"), f("receiverName")).Where(r => r["senderName"] == f("senderName")).ToList();
                return sent.Count > 0 && sent.All(r => r["isRead"] == "1");
            });

            // The reader has read every message of the conversation that the reader did not send.
            StubServer.Script(app, Root + "mark_as_read.php", tables.Sync, (f, ctx) =>
            {
                var unread = Conversation(f, f("senderName"), f("readerName")).Where(r => r["senderName"] != f("readerName") && r["isRead"] != "1").ToList();
                foreach (var r in unread) r["isRead"] = "1";
                return new { status = "success", marked = unread.Count };
            });
        }
    }
}
