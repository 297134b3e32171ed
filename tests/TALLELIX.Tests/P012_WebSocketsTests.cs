/*
 * Tests Mn_Host, the match host over web sockets, against the server's match relay, with
 * RelayPlayer objects acting as joining players. StartHost wires the host's events into lists that
 * the assertions read. OpenMatch waits until the relay has handed out a match id. Players are kept
 * in _players so Dispose closes their connections after each test.
 */
using System.Collections.Generic;
using System.Linq;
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
        readonly ServerFixture _server;
        readonly List<RelayPlayer> _players = new List<RelayPlayer>();
        readonly List<string> _matchIds = new List<string>(), _joins = new List<string>(), _leaves = new List<string>();
        readonly List<(string player, string sub, string value)> _messages = new List<(string, string, string)>();

        public P012_WebSocketsTests(ServerFixture server) { _server = server; }

        public override void Dispose()
        {
            base.Dispose();
            _players.ForEach(p => p.Dispose());
        }

        Mn_Host StartHost(string matchId = "")
        {
            var host = RelayPlayer.Host(_server, matchId);
            host.OnMatchId.AddListener(_matchIds.Add);
            host.OnPlayerJoin.AddListener(_joins.Add);
            host.OnPlayerLeave.AddListener(_leaves.Add);
            // Listeners are attached before SetActive, so events raised from activation on are all
            // captured.
            host.OnPlayerMessage.AddListener((player, sub, value) => _messages.Add((player, sub, value)));
            host.gameObject.SetActive(true);
            return host;
        }

        Mn_Host OpenMatch()
        {
            var host = StartHost();
            // Exactly one match id marks the host as connected and registered.
            Assert.True(EngineLoop.RunUntil(() => _matchIds.Count == 1, 3000));
            return host;
        }

        RelayPlayer Join(string matchId)
        {
            var player = new RelayPlayer(_server, matchId);
            _players.Add(player);
            return player;
        }

        [Fact]
        public void Host_Connects_AndGetsItsShortMatchId_WhichASecondHostCannotTake()
        {
            var host = OpenMatch();
            string id = Assert.Single(_matchIds);
            Assert.True(host.IsOpen);
            // Match ids are eight letters or digits.
            Assert.Matches("^[0-9A-Za-z]{8}$", id);
            Assert.Equal(id, host.GetMatchId());
            // A player joining by that id gets it back in its join reply.
            Assert.Equal(id, (string)Join(id).Joined["data"]["match_id"]);

            var second = RelayPlayer.Host(_server, id);
            var replies = new List<string>();
            second.OnRawJson.AddListener(replies.Add);
            second.OnMatchId.AddListener(_matchIds.Add);
            second.gameObject.SetActive(true);
            // A second host asking for a taken id gets one raw reply but no match id, so _matchIds
            // keeps a single entry.
            Assert.True(EngineLoop.RunUntil(() => replies.Count == 1, 3000));
            Assert.Single(_matchIds);
        }

        [Fact]
        public void Players_JoinAndLeave_RaiseTheHostsEvents()
        {
            var host = OpenMatch();
            // Players get ids in join order, starting from 1.
            Assert.Equal("1", Join(host.GetMatchId()).Id);
            Assert.Equal("2", Join(host.GetMatchId()).Id);

            _players[0].Close();
            Assert.True(EngineLoop.RunUntil(() => _leaves.Count == 1, 3000));

            Assert.Equal(new[] { "1", "2" }, _joins);
            Assert.Equal(new[] { "1" }, _leaves);
        }

        [Fact]
        public void PlayerEvents_ReachOnPlayerMessage_WithValueOrInfo()
        {
            var host = OpenMatch();
            var player = Join(host.GetMatchId());
            player.Event(host.GetMatchId(), "nickname", "Ada");
            // Sent under the info key instead of the default, the event still reaches
            // OnPlayerMessage as its value.
            player.Event(host.GetMatchId(), "ready", "yes", key: "info");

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

            // Next reads a player's messages in arrival order, so the second player sees the
            // direct message before the broadcast.
            JObject toSecond = _players[1].Next();
            Assert.Equal(("host.to_player", "turn", "yours"), ((string)toSecond["event"], (string)toSecond["data"]["data"]["sub_event"], (string)toSecond["data"]["data"]["value"]));
            foreach (var player in _players)
            {
                JObject broadcast = player.Next();
                Assert.Equal(("broadcast.to_player", "round", "3"), ((string)broadcast["event"], (string)broadcast["data"]["data"]["sub_event"], (string)broadcast["data"]["data"]["value"]));
            }
        }

        [Fact]
        public void SendCloseMatch_ClosesThePlayers()
        {
            var host = OpenMatch();
            Join(host.GetMatchId());

            host.SendCloseMatch();

            // Players are told the match closed, while the host's own socket stays open.
            Assert.Equal("match closed", (string)_players[0].Next()["closed"]);
            Assert.True(host.IsOpen);
        }

        [Fact]
        public void DestroyingTheHost_ClosesTheMatch_AndItsSocket()
        {
            var host = OpenMatch();
            Join(host.GetMatchId());

            Object.Destroy(host.gameObject);

            Assert.Equal("match closed", (string)_players[0].Next()["closed"]);
            // Destroying the host's object closes the match for players and, after some frames,
            // the host's socket too.
            Assert.True(EngineLoop.RunUntil(() => !host.IsOpen, 3000));
        }
    }
}
