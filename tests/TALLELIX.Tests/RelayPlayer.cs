// Test helper: a player's page on the stub server's websocket match relay (parts 012 and 030), played by the test's own
// ClientWebSocket; each wait runs engine frames, so the host's sockets work meanwhile.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TALLELIX.Api.WebSocketsSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public sealed class RelayPlayer : IDisposable
    {
        readonly ClientWebSocket _socket = new ClientWebSocket();

        /// <summary>The relay's answer to the join.</summary>
        public JObject Joined { get; }
        public string Id => (string)Joined["data"]?["player_id"];

        public RelayPlayer(ServerFixture server, string matchId)
        {
            Await(_socket.ConnectAsync(new Uri(Link(server)), default));
            Send(new JObject { ["event"] = "player.join_match", ["match_id"] = matchId });
            Joined = Next();
        }

        /// <summary>A Mn_Host connecting to the relay on Start (its fields set as in the Inspector); activate it after adding listeners.</summary>
        public static Mn_Host Host(ServerFixture server, string matchId = "")
        {
            var info = ScriptableObject.CreateInstance<SO_SocketInfo>().Set("linkNoProduction", Link(server));
            return TALLELIX.Tests.Host.Add<Mn_Host>().Set("soSocketInfo", info).Set("connectOnStart", true).Set("matchId", matchId);
        }

        static string Link(ServerFixture server) => "ws" + server.Url.Substring("http".Length) + "/";

        public void Send(JObject message) =>
            Await(_socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString()), WebSocketMessageType.Text, true, default));

        /// <summary>A player.generic_event {sub_event, key: value} to the host of the match.</summary>
        public void Event(string matchId, string subEvent, string value, string key = "value") => Send(new JObject
        {
            ["event"] = "player.generic_event", ["match_id"] = matchId, ["data"] = new JObject { ["sub_event"] = subEvent, [key] = value }
        });

        /// <summary>The next message; a close from the relay reads as {"closed": description}.</summary>
        public JObject Next()
        {
            var buffer = new byte[8192];
            WebSocketReceiveResult r = Await(_socket.ReceiveAsync(new ArraySegment<byte>(buffer), default));
            return r.MessageType == WebSocketMessageType.Close ? new JObject { ["closed"] = r.CloseStatusDescription } : JObject.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count));
        }

        public void Close() => Await(_socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default));

        public void Dispose() => _socket.Dispose();

        static void Await(Task task)
        {
            Assert.True(EngineLoop.RunUntil(() => task.IsCompleted, 3000));
            task.GetAwaiter().GetResult();
        }

        static T Await<T>(Task<T> task)
        {
            Await((Task)task);
            return task.Result;
        }
    }
}
