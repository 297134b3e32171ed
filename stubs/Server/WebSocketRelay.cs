// Stand-in of the websocket match relay (part 012; the URL is SO_SocketInfo's link, here ws://<server>/): a host opens a
// match, players join it by its id and get the lowest free number, and the relay forwards between the host and its players.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    static class WebSocketRelay
    {
        const string Base62 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        sealed class Client
        {
            public readonly WebSocket Socket;
            readonly SemaphoreSlim m_Sending = new SemaphoreSlim(1, 1);
            public Match Match;
            public int PlayerId;

            public Client(WebSocket socket) { Socket = socket; }

            public async Task Send(JsonNode message)
            {
                await m_Sending.WaitAsync();
                try { if (Socket.State == WebSocketState.Open) await Socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None); }
                catch (WebSocketException) { }
                finally { m_Sending.Release(); }
            }

            public async Task CloseMatch()
            {
                await m_Sending.WaitAsync();
                try { if (Socket.State == WebSocketState.Open) await Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "match closed", CancellationToken.None); }
                catch (WebSocketException) { }
                finally { m_Sending.Release(); }
            }
        }

        sealed class Match
        {
            public string Id;
            public Client Host;
            public readonly SortedDictionary<int, Client> Players = new SortedDictionary<int, Client>();
        }

        public static void Map(WebApplication app)
        {
            var matches = new Dictionary<string, Match>();
            object sync = new object();
            app.UseWebSockets();
            app.MapGet("/", async ctx =>
            {
                if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
                using WebSocket socket = await ctx.WebSockets.AcceptWebSocketAsync();
                var client = new Client(socket);
                for (JsonNode message; (message = await Receive(socket)) != null;)
                {
                    List<(Client to, JsonNode message)> sends;
                    lock (sync) sends = Handle(matches, client, message as JsonObject);
                    foreach (var (to, m) in sends) await (m == null ? to.CloseMatch() : to.Send(m));
                }
                List<(Client, JsonNode)> left;
                lock (sync) left = Leave(matches, client);
                foreach (var (to, m) in left) await (m == null ? to.CloseMatch() : to.Send(m));
                if (socket.State == WebSocketState.CloseReceived) await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            });
        }

        /// <summary>What one message makes the relay send: (client, message), or (client, null) to close a player's socket.</summary>
        static List<(Client, JsonNode)> Handle(Dictionary<string, Match> matches, Client client, JsonObject msg)
        {
            string ev = (string)msg?["event"];
            string id = (string)msg?["match_id"];
            matches.TryGetValue(id ?? "", out Match match);
            var sends = new List<(Client, JsonNode)>();
            JsonObject Reply(string error, JsonObject data = null) => error == null
                ? new JsonObject { ["event"] = ev, ["success"] = true, ["data"] = data }
                : new JsonObject { ["event"] = ev, ["success"] = false, ["error"] = error };

            switch (ev)
            {
                case "host.init_match":
                    if (string.IsNullOrEmpty(id)) do id = new string(Enumerable.Range(0, 8).Select(_ => Base62[Random.Shared.Next(Base62.Length)]).ToArray()); while (matches.ContainsKey(id));
                    else if (match != null && match.Host != client) { sends.Add((client, Reply("match already exists"))); break; }
                    matches[id] = client.Match = new Match { Id = id, Host = client };
                    sends.Add((client, Reply(null, new JsonObject { ["match_id"] = id })));
                    break;
                case "host.close_match":
                    if (match == null || match.Host != client) { sends.Add((client, Reply("match not found"))); break; }
                    sends.AddRange(Close(matches, match));
                    sends.Add((client, Reply(null, new JsonObject { ["match_id"] = id })));
                    break;
                case "host.to_player":
                case "broadcast.to_player":
                    if (match == null || match.Host != client) { sends.Add((client, Reply("match not found"))); break; }
                    var targets = ev == "broadcast.to_player" ? match.Players.Values.ToList()
                        : match.Players.TryGetValue(int.TryParse((string)msg["player_id"], out int pid) ? pid : 0, out Client player) ? new List<Client> { player } : null;
                    if (targets == null) { sends.Add((client, Reply("player not found"))); break; }
                    sends.AddRange(targets.Select(t => (t, (JsonNode)new JsonObject { ["event"] = ev, ["match_id"] = id, ["data"] = msg["data"]?.DeepClone() })));
                    break;
                case "player.join_match":
                    if (match == null || client.Match != null) { sends.Add((client, Reply(match == null ? "match not found" : "already in a match"))); break; }
                    client.Match = match;
                    client.PlayerId = Enumerable.Range(1, match.Players.Count + 1).First(n => !match.Players.ContainsKey(n));
                    match.Players[client.PlayerId] = client;
                    var joined = new JsonObject { ["match_id"] = id, ["player_id"] = client.PlayerId.ToString() };
                    sends.Add((client, Reply(null, joined)));
                    sends.Add((match.Host, new JsonObject { ["event"] = ev, ["data"] = joined.DeepClone() }));
                    break;
                case "player.generic_event":
                    if (match == null || client.Match != match || match.Host == client) { sends.Add((client, Reply("match not found"))); break; }
                    sends.Add((match.Host, new JsonObject
                    {
                        ["event"] = ev, ["data"] = new JsonObject { ["player_id"] = client.PlayerId.ToString(), ["data"] = msg["data"]?.DeepClone() }
                    }));
                    break;
                default:
                    sends.Add((client, Reply(msg == null ? "not a JSON object" : "unknown event")));
                    break;
            }
            return sends;
        }

        /// <summary>A closed socket: a player leaves its match (the host is told), a host's match closes.</summary>
        static List<(Client, JsonNode)> Leave(Dictionary<string, Match> matches, Client client)
        {
            Match match = client.Match;
            if (match == null || !matches.ContainsKey(match.Id)) return new List<(Client, JsonNode)>();
            if (match.Host == client) return Close(matches, match);
            match.Players.Remove(client.PlayerId);
            return new List<(Client, JsonNode)> { (match.Host, new JsonObject
            {
                ["event"] = "player.leave", ["data"] = new JsonObject { ["match_id"] = match.Id, ["player_id"] = client.PlayerId.ToString() }
            }) };
        }

        static List<(Client, JsonNode)> Close(Dictionary<string, Match> matches, Match match)
        {
            matches.Remove(match.Id);
            return match.Players.Values.Select(p => (p, (JsonNode)null)).ToList();
        }

        /// <summary>The next text message parsed as JSON (a JsonValue when it is not an object); null once the socket closes.</summary>
        static async Task<JsonNode> Receive(WebSocket socket)
        {
            var buffer = new byte[8192];
            using var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult part = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (part.MessageType == WebSocketMessageType.Close) return null;
                    message.Write(buffer, 0, part.Count);
                    if (part.EndOfMessage) break;
                }
            }
            catch (WebSocketException) { return null; }
            try { return JsonNode.Parse(message.ToArray()) ?? JsonValue.Create(""); }
            catch (JsonException) { return JsonValue.Create(""); }
        }
    }
}
