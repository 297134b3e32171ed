using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TALLELIX.Api.WebSocketsSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>Part 012's host over the NativeWebSocket stand-in against the stub server's match relay; the tests play the players.</summary>
    [Collection("server")]
    public class P012_WebSocketsTests : EngineTest
    {
        readonly string _link;
        readonly List<ClientWebSocket> _players = new List<ClientWebSocket>();
        readonly List<string> _matchIds = new List<string>(), _joins = new List<string>(), _leaves = new List<string>();
        readonly List<(string player, string sub, string value)> _messages = new List<(string, string, string)>();

        public P012_WebSocketsTests(ServerFixture server) { _link = "ws" + server.Url.Substring("http".Length) + "/"; }

        public override void Dispose()
        {
            base.Dispose();
            _players.ForEach(p => p.Dispose());
        }

        Mn_Host StartHost(string matchId = "")
        {
            var info = ScriptableObject.CreateInstance<SO_SocketInfo>().Set("linkNoProduction", _link);
            var host = Host.Add<Mn_Host>().Set("soSocketInfo", info).Set("connectOnStart", true).Set("matchId", matchId);
            host.OnMatchId.AddListener(_matchIds.Add);
            host.OnPlayerJoin.AddListener(_joins.Add);
            host.OnPlayerLeave.AddListener(_leaves.Add);
            host.OnPlayerMessage.AddListener((player, sub, value) => _messages.Add((player, sub, value)));
            host.gameObject.SetActive(true);
            return host;
        }

        Mn_Host OpenMatch()
        {
            var host = StartHost();
            Assert.True(EngineLoop.RunUntil(() => _matchIds.Count == 1, 3000));
            return host;
        }

        /// <summary>Runs frames (the host's sockets work meanwhile) until the test's own socket call is done.</summary>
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

        static void Send(ClientWebSocket player, JObject message) =>
            Await(player.SendAsync(Encoding.UTF8.GetBytes(message.ToString()), WebSocketMessageType.Text, true, default));

        /// <summary>The player's next message; a close from the relay reads as {"closed": description}.</summary>
        static JObject Next(ClientWebSocket player)
        {
            var buffer = new byte[8192];
            WebSocketReceiveResult r = Await(player.ReceiveAsync(new ArraySegment<byte>(buffer), default));
            return r.MessageType == WebSocketMessageType.Close ? new JObject { ["closed"] = r.CloseStatusDescription } : JObject.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count));
        }

        /// <summary>A player's socket joining the match; the relay's reply.</summary>
        JObject Join(string matchId)
        {
            var player = new ClientWebSocket();
            _players.Add(player);
            Await(player.ConnectAsync(new Uri(_link), default));
            Send(player, new JObject { ["event"] = "player.join_match", ["match_id"] = matchId });
            return Next(player);
        }

        [Fact]
        public void Host_Connects_AndGetsItsShortMatchId_WhichASecondHostCannotTake()
        {
            var host = OpenMatch();
            string id = Assert.Single(_matchIds);
            Assert.True(host.IsOpen);
            Assert.Matches("^[0-9A-Za-z]{8}$", id);
            Assert.Equal(id, host.GetMatchId());
            Assert.Equal(id, (string)Join(id)["data"]["match_id"]);

            var second = StartHost(id);
            EngineLoop.RunUntil(() => second.IsOpen, 3000);
            EngineLoop.Run(30);
            Assert.Single(_matchIds);
        }

        [Fact]
        public void Players_JoinAndLeave_RaiseTheHostsEvents()
        {
            var host = OpenMatch();
            Assert.Equal("1", (string)Join(host.GetMatchId())["data"]["player_id"]);
            Assert.Equal("2", (string)Join(host.GetMatchId())["data"]["player_id"]);

            Await(_players[0].CloseAsync(WebSocketCloseStatus.NormalClosure, "", default));
            Assert.True(EngineLoop.RunUntil(() => _leaves.Count == 1, 3000));

            Assert.Equal(new[] { "1", "2" }, _joins);
            Assert.Equal(new[] { "1" }, _leaves);
        }

        [Fact]
        public void PlayerEvents_ReachOnPlayerMessage_WithValueOrInfo()
        {
            var host = OpenMatch();
            Join(host.GetMatchId());
            Send(_players[0], JObject.Parse($"{{'event':'player.generic_event','match_id':'{host.GetMatchId()}','data':{{'sub_event':'nickname','value':'Ada'}}}}"));
            Send(_players[0], JObject.Parse($"{{'event':'player.generic_event','match_id':'{host.GetMatchId()}','data':{{'sub_event':'ready','info':'yes'}}}}"));

            Assert.True(EngineLoop.RunUntil(() => _messages.Count == 2, 3000));
            Assert.Equal(new[] { ("1", "nickname", "Ada"), ("1", "ready", "yes") }, _messages);
        }

        [Fact]
        public void SendHostToPlayer_ReachesThatPlayer_AndSendBroadcast_ReachesEveryPlayer()
        {
            var host = OpenMatch();
            Join(host.GetMatchId());
            Join(host.GetMatchId());

            host.SendHostToPlayer("2", "turn", "yours");
            host.SendBroadcast("round", "3");

            JObject toSecond = Next(_players[1]);
            Assert.Equal(("host.to_player", "turn", "yours"), ((string)toSecond["event"], (string)toSecond["data"]["data"]["sub_event"], (string)toSecond["data"]["data"]["value"]));
            foreach (var player in _players)
            {
                JObject broadcast = Next(player);
                Assert.Equal(("broadcast.to_player", "round", "3"), ((string)broadcast["event"], (string)broadcast["data"]["data"]["sub_event"], (string)broadcast["data"]["data"]["value"]));
            }
        }

        [Fact]
        public void SendCloseMatch_ClosesThePlayers_AndTheMatch()
        {
            var host = OpenMatch();
            Join(host.GetMatchId());

            host.SendCloseMatch();

            Assert.Equal("match closed", (string)Next(_players[0])["closed"]);
            Assert.True(host.IsOpen);
        }

        [Fact]
        public void DestroyingTheHost_ClosesTheMatch_AndItsSocket()
        {
            var host = OpenMatch();
            Join(host.GetMatchId());

            UnityEngine.Object.Destroy(host.gameObject);

            Assert.Equal("match closed", (string)Next(_players[0])["closed"]);
            Assert.True(EngineLoop.RunUntil(() => !host.IsOpen, 3000));
        }
    }
}
