/*
 * Drives a lobby session manager with pooled per-player entries through a host connected to a
 * shared server fixture. RelayPlayer objects join the match and send sub-events, and the listeners
 * added in OpenMatch route those to lobby or player-instance methods. Each lobby event is logged
 * as a name, optionally followed by a number, in _log. Messages arrive asynchronously, so every
 * step waits with EngineLoop.RunUntil (up to 3000) for a log line or a UI state. The required
 * order is Lobby, then OpenMatch, then Join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLELIX.Api.WebSocketsSystem;
using TALLELIX.GameplaySystems.QrMultiplayerSystem;
using TALLELIX.UIModule.ElementCyclerSystem;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>Part 030's lobby joined to a 012 Mn_Host on the stub server's relay; the tests play the players' pages.</summary>
    [Collection("server")]
    public class P030_QrLobbyTests : EngineTest
    {
        /// <summary>
        /// The fixture comes from the "server" collection, so xUnit shares it and does not run
        /// these tests in parallel with others in that collection.
        /// </summary>
        readonly ServerFixture _server;
        readonly List<RelayPlayer> _players = new List<RelayPlayer>();
        /// <summary>
        /// Entries read like "OnPlayerConnected 1", or just the event name for events without an
        /// argument.
        /// </summary>
        readonly List<string> _log = new List<string>();
        /// <summary>
        /// These are two distinct 1x1 sprites, compared by reference when checking what a cycler
        /// shows.
        /// </summary>
        readonly Sprite _cat = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), _dog = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        GameObject _entries;
        Mn_Host _host;

        public P030_QrLobbyTests(ServerFixture server) { _server = server; }

        /// <summary>
        /// The engine state is torn down before the relay players that were connected to it are
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _players.ForEach(p => p.Dispose());
        }

        /// <summary>
        /// The identifiers "cat" and "dog" pair with _cat and _dog by position, and the cycler
        /// shows its current sprite on the added Image.
        /// </summary>
        Mn_ElementCycler2D Cycler(Transform parent)
        {
            var cycler = Host.Add<Mn_ElementCycler2D>("Character", parent);
            cycler.Set("targetImage", cycler.gameObject.AddComponent<Image>())
                .Set("identifiers", new List<string> { "cat", "dog" }).Set("sprites", new List<Sprite> { _cat, _dog });
            cycler.gameObject.SetActive(true);
            return cycler;
        }

        /// <summary>The lobby with its pooled entries (ready icon, character cycler) and its events logged.</summary>
        Mn_LobbyPlayerSessionManager Lobby(int playerNumber)
        {
            // The entry is the pool's template, holding a ready icon and a character cycler; the
            // pool keeps two copies between an active parent and a parked one.
            var entry = Host.Add<Mn_StartingPlayerUiInfo>("Entry");
            entry.Set("readyIcon", Host.Add<Image>("Ready", entry.transform)).Set("characterCycler2D", Cycler(entry.transform));
            var pooler = Host.Add<Mn_Pooler>().Set("poolableObject", entry.gameObject).Set("poolStack", 2)
                .Set("activeParent", new GameObject("Active")).Set("deactiveParent", new GameObject("Parked"));
            pooler.gameObject.SetActive(true);
            _entries = new GameObject("Entries");
            // maxPlayers 3 caps IncreasePlayerNumber, and shown entries are placed under _entries,
            // which Entries() reads.
            var lobby = Host.Add<Mn_LobbyPlayerSessionManager>().Set("playerNumber", playerNumber).Set("maxPlayers", 3)
                .Set("playerUiInfoPooler", pooler).Set("playerUiInfoParent", _entries);
            // Listeners go on before SetActive, so events raised from activation onward all reach
            // _log.
            foreach (string name in new[] { "OnPlayerNumberDecided", "OnPlayerNumberChanged", "OnPlayerConnected", "OnPlayerDisconnected" })
                lobby.Get<UnityEvent<int>>(name).AddListener(n => _log.Add(name + " " + n));
            foreach (string name in new[] { "OnAllPlayersConnected", "OnAllPlayersReady" })
                lobby.Get<UnityEvent>(name).AddListener(() => _log.Add(name));
            lobby.gameObject.SetActive(true);
            return lobby;
        }

        /// <summary>The host with the lobby on its events, as the scene wires them; the match is open when it returns.</summary>
        void OpenMatch(Mn_LobbyPlayerSessionManager lobby)
        {
            _host = RelayPlayer.Host(_server);
            bool open = false;
            // OnMatchId marks the lobby's session as created and releases the wait below.
            _host.OnMatchId.AddListener(_ => { lobby.OnSessionCreated(); open = true; });
            _host.OnPlayerJoin.AddListener(lobby.OnPlayerConnect);
            _host.OnPlayerLeave.AddListener(lobby.OnPlayerDisconnect);
            On("ready", (id, _) => lobby.PlayerConfirmedReady(id));
            On("nickname", lobby.ChangeNickname);
            On("character", lobby.ChangeCharacter);
            _host.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => open, 3000));
        }

        /// <summary>
        /// Player ids arrive as strings and are parsed to int; int.Parse throws if an id is not
        /// numeric.
        /// </summary>
        void On(string subEvent, Action<int, string> handler) =>
            _host.OnPlayerMessage.AddListener((player, sub, value) => { if (sub == subEvent) handler(int.Parse(player), value); });

        RelayPlayer Join(string expectedLog)
        {
            // The player is registered for disposal before the wait, so it is closed even when the
            // wait fails.
            var player = new RelayPlayer(_server, _host.GetMatchId());
            _players.Add(player);
            Assert.True(EngineLoop.RunUntil(() => _log.Contains(expectedLog), 3000));
            return player;
        }

        /// <summary>
        /// Passing true includes inactive entries, so hidden ones are still found.
        /// </summary>
        Mn_StartingPlayerUiInfo[] Entries() => _entries.GetComponentsInChildren<Mn_StartingPlayerUiInfo>(true);

        [Fact]
        public void PlayerNumber_UpDownWithinBounds_AndConfirmed()
        {
            var lobby = Lobby(2);
            // Starting from 2 with a maximum of 3, the first increase logs 3 and the second logs
            // nothing.
            lobby.IncreasePlayerNumber(); lobby.IncreasePlayerNumber();
            // The decreases log 2 and then 1, and the third stops at 1 without logging.
            lobby.DecreasePlayerNumber(); lobby.DecreasePlayerNumber(); lobby.DecreasePlayerNumber();
            lobby.Confirm();
            Assert.Equal(new[] { "OnPlayerNumberChanged 3", "OnPlayerNumberChanged 2", "OnPlayerNumberChanged 1", "OnPlayerNumberDecided 1" }, _log);
        }

        [Fact]
        public void PlayersConnect_ThroughTheHost_OneEntryEach()
        {
            OpenMatch(Lobby(2));
            Join("OnPlayerConnected 1");
            // With playerNumber 2, the second join also raises OnAllPlayersConnected.
            Join("OnAllPlayersConnected");

            // Opening the session logs the decided number 2 first.
            Assert.Equal(new[] { "OnPlayerNumberDecided 2", "OnPlayerConnected 1", "OnPlayerConnected 2", "OnAllPlayersConnected" }, _log);
            // Players get ids 1 and 2 in join order, each with a default nickname.
            Assert.Equal(new[] { (1, "Giocatore 1"), (2, "Giocatore 2") }, Entries().Select(e => (e.GetId(), e.Nickname)));
        }

        [Fact]
        public void PlayersPages_SetNicknameAndCharacter_AndGetReady()
        {
            OpenMatch(Lobby(2));
            RelayPlayer first = Join("OnPlayerConnected 1"), second = Join("OnPlayerConnected 2");

            first.Event(_host.GetMatchId(), "nickname", "Ada");
            second.Event(_host.GetMatchId(), "character", "dog");
            // The ready message carries an empty value, because only the sub-event matters.
            first.Event(_host.GetMatchId(), "ready", "");
            var entries = Entries();
            // Readiness shows as whether the entry's ready icon is active.
            Func<int, bool> ready = i => entries[i].Get<Image>("readyIcon").gameObject.activeSelf;
            Assert.True(EngineLoop.RunUntil(() => ready(0) && entries[1].GetCharacter() == "dog", 3000));
            Assert.Equal(("Ada", "Giocatore 2"), (entries[0].Nickname, entries[1].Nickname));
            Func<int, Sprite> shown = i => entries[i].Get<Mn_ElementCycler2D>("characterCycler2D").Get<Image>("targetImage").sprite;
            // Entry 0 keeps "cat", the first identifier, while entry 1 shows the _dog sprite it
            // was sent.
            Assert.Equal(("cat", _cat, _dog), (entries[0].GetCharacter(), shown(0), shown(1)));
            Assert.False(ready(1));

            second.Event(_host.GetMatchId(), "ready", "");
            Assert.True(EngineLoop.RunUntil(() => _log.Contains("OnAllPlayersReady"), 3000));
            // Once both players are ready, OnAllPlayersReady fires and both icons are hidden
            // again.
            Assert.False(ready(0) || ready(1));
        }

        [Fact]
        public void AReconnectingPlayer_KeepsItsOneEntry()
        {
            OpenMatch(Lobby(2));
            RelayPlayer first = Join("OnPlayerConnected 1");
            Join("OnPlayerConnected 2");
            first.Event(_host.GetMatchId(), "nickname", "Ada");
            Assert.True(EngineLoop.RunUntil(() => Entries()[0].Nickname == "Ada", 3000));

            first.Close();
            Assert.True(EngineLoop.RunUntil(() => _log.Contains("OnPlayerDisconnected 1"), 3000));
            // Clearing the log leaves only what the reconnection itself raises.
            _log.Clear();
            Join("OnPlayerConnected 1");

            Assert.Equal(new[] { "OnPlayerConnected 1", "OnAllPlayersConnected" }, _log);
            // The rejoining page gets id 1 again and reuses its entry, nickname included, so no
            // third entry appears.
            Assert.Equal(new[] { (1, "Ada"), (2, "Giocatore 2") }, Entries().Select(e => (e.GetId(), e.Nickname)));
        }

        [Fact]
        public void PlayerInstance_ScoresAndCharacter_FromThePlayersPage()
        {
            OpenMatch(Lobby(1));
            RelayPlayer player = Join("OnPlayerConnected 1");
            var info = Host.Add<Mn_GamePlayerUiInfo>();
            info.gameObject.SetActive(true);
            info.Setup(int.Parse(player.Id));
            // The cycler has no parent here, because the instance uses it only to track the
            // current character.
            var instance = Host.Add<Mn_PlayerInstance>().Set("characterCycler", Cycler(null));
            instance.gameObject.SetActive(true);
            instance.Setup(info, _host);
            var scores = new List<int>();
            instance.onScoreGained.AddListener(() => scores.Add(info.GetScore()));
            instance.onScoreLost.AddListener(() => scores.Add(-info.GetScore()));
            // Non-negative values go to GainScore, and negative ones go to LoseScore as a positive
            // amount.
            On("score", (id, value) => { if (id == instance.GetId()) { int n = int.Parse(value); if (n >= 0) instance.GainScore(n); else instance.LoseScore(-n); } });
            On("character", (id, value) => instance.ChangeCharacter(value));

            foreach (string change in new[] { "5", "-2", "-9" }) player.Event(_host.GetMatchId(), "score", change);
            player.Event(_host.GetMatchId(), "character", "dog");
            // The character message is sent last on the same connection, so waiting for "dog" also
            // waits for the score messages before it.
            Assert.True(EngineLoop.RunUntil(() => instance.Get<Mn_ElementCyclerBase>("characterCycler").GetCurrentElementIdentifier() == "dog", 3000));

            // Gaining 5 gives a score of 5, losing 2 gives 3 (logged as -3), and losing 9 stops at
            // 0 rather than going negative.
            Assert.Equal(new[] { 5, -3, 0 }, scores);
        }
    }
}
