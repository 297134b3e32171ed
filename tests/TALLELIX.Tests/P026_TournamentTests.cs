using System.Collections.Generic;
using System.Linq;
using TALLELIX.GamePlaySystem.TournamentSystem;
using TALLELIX.UIModule.LayoutAutoResize;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using O = TALLELIX.GamePlaySystem.TournamentSystem.E_TournamentLayoutOrientation;

namespace TALLELIX.Tests
{
    public class P026_TournamentTests : EngineTest
    {
        /// <summary>
        /// Marks a slot with no player in the expected name arrays. The value is the slot class's
        /// own constant, so no assertion depends on what it holds.
        /// </summary>
        const string _ = Mn_TournamentParticipantSlot.EMPTY_NAME;
        /// <summary>
        /// Three distinct connector colours, so the Connectors test can tell which result each leg
        /// was painted for.
        /// </summary>
        static readonly Color Won = Color.green, Lost = Color.red, Pending = Color.blue;
        /// <summary>
        /// Manager fills these with fresh sprites on each call. Assertions compare them by identity
        /// with Assert.Same, so they must be the same instances handed to the prefab.
        /// </summary>
        Sprite normal, passed, failed;

        /// <summary>A Canvas root with the manager on its bracket RectTransform; the slot prefab is a UI object with an Image.</summary>
        Mn_TournamentManager Manager(O orientation, params string[] players)
        {
            // The bracket object is parented under this root, which carries a Canvas as a real UI
            // screen would.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            Sprite S(string n) => Sprite.Create(new Texture2D(1, 1) { name = n }, new Rect(0, 0, 1, 1), Vector2.zero);
            (normal, passed, failed) = (S("normal"), S("passed"), S("failed"));
            // The slot template carries the three state sprites. The Build test expects the passed
            // sprite on a winning slot, and the Winners test expects the failed sprite on a loser.
            var prefab = new GameObject("Slot", typeof(RectTransform)).AddComponent<Mn_TournamentParticipantSlot>()
                .Set("defaultSprite", normal).Set("passedSprite", passed).Set("notPassedSprite", failed);
            var go = new GameObject("Bracket", typeof(RectTransform));
            // Kept inactive until the caller activates it, so the manager starts up only after the
            // fields below are set, the same pattern Host.Add follows.
            go.SetActive(false);
            // Passing false keeps the local position, rotation and scale rather than preserving
            // the world pose.
            go.transform.SetParent(canvas.transform, false);
            // Ordered seeding with no random byes makes seats follow the input order. The 100x40
            // slots, 80 round gap and 20 match gap are the numbers the Layout and Connectors tests
            // compute with.
            return go.AddComponent<Mn_TournamentManager>().Set("participantSlotPrefab", prefab).Set("orientation", orientation)
                .Set("seedingMode", E_TournamentSeedingMode.Ordered).Set("randomizeByesWhenNotPowerOfTwo", false)
                .Set("slotWidth", 100f).Set("slotHeight", 40f).Set("roundGap", 80f).Set("matchGap", 20f)
                .Set("connectorThickness", 4f).Set("minRootSize", new Vector2(10, 10))
                .Set("connectorColorWon", Won).Set("connectorColorLost", Lost).Set("connectorColorPending", Pending)
                .Set("playerNames", players.ToList());
        }

        Mn_TournamentManager Built(O orientation, params string[] players)
        {
            var m = Manager(orientation, players);
            m.gameObject.SetActive(true);
            m.BuildTournament();
            // One frame lets the work the manager defers to the next update run before the caller
            // inspects the bracket.
            EngineLoop.Step();
            return m;
        }

        /// <summary>
        /// Gives each slot's playerName, column by column. In one-sided layouts each column holds
        /// half as many slots as the one before, e.g. 8, 4, 2, 1.
        /// </summary>
        static string[][] Names(Mn_TournamentManager m) => m.InternalSlots.Select(c => c.Select(s => s.playerName).ToArray()).ToArray();
        static Mn_TournamentParticipantSlot Slot(Mn_TournamentManager m, int c, int i) => m.InternalSlots[c][i];
        /// <summary>
        /// Fires the slot's click handler directly, as the event system would, with a pointer event
        /// that has no event system behind it.
        /// </summary>
        static void Click(Mn_TournamentParticipantSlot s) => ((IPointerClickHandler)s).OnPointerClick(new PointerEventData(null));
        /// <summary>
        /// Each ready match becomes round/match:playerA-playerB, joined by commas, so one string
        /// compares the whole ready list. With no ready match the result is an empty string.
        /// </summary>
        static string Ready(Mn_TournamentManager m) => string.Join(",", m.GetAllReadyMatches().Select(r => $"{r.roundIndex}/{r.matchIndex}:{r.playerA}-{r.playerB}"));

        /// <summary>The slot's rect in the bracket root's space, from its world corners.</summary>
        static Rect RectIn(RectTransform root, Component c)
        {
            // GetWorldCorners fills the array bottom-left, top-left, top-right, bottom-right, so
            // entries 0 and 2 are opposite corners.
            var w = new Vector3[4];
            ((RectTransform)c.transform).GetWorldCorners(w);
            // Both corners are brought into the root's local space, so the result can be compared
            // with RootRect.rect wherever the root sits.
            Vector2 a = root.InverseTransformPoint(w[0]), b = root.InverseTransformPoint(w[2]);
            return MinMax(a.x, a.y, b.x, b.y);
        }

        /// <summary>
        /// The union of every slot's rect in the root's space, i.e. the smallest box that holds all
        /// the slots.
        /// </summary>
        static Rect Bounds(Mn_TournamentManager m)
        {
            var rs = m.InternalSlots.SelectMany(c => c).Select(s => RectIn(m.RootRect, s)).ToList();
            return MinMax(rs.Min(r => r.xMin), rs.Min(r => r.yMin), rs.Max(r => r.xMax), rs.Max(r => r.yMax));
        }

        /// <summary>
        /// Builds a Rect from its minimum and maximum corners; e.g. (1, 2, 4, 6) gives x 1, y 2,
        /// width 3, height 4.
        /// </summary>
        static Rect MinMax(float xMin, float yMin, float xMax, float yMax) => new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        /// <summary>
        /// Compares to two decimal places, for positions that pass through scaling and transforms.
        /// </summary>
        static void Near(float expected, float actual) => Assert.Equal(expected, actual, 2);

        /// <summary>
        /// The seven raw names clean down to five: they are trimmed, the blank one is dropped, and
        /// bob is dropped as a case-insensitive repeat of Bob. That leaves a bracket of 8 seats,
        /// three of them empty.
        /// </summary>
        [Fact]
        public void Build_CleansNames_ByesAdvanceAndFade()
        {
            // Captures the build's Debug output, where the removed duplicate is reported.
            using var log = new LogCapture();
            var m = Built(O.HorizontalRight, " Ann ", "Bob", "bob", "  ", "Cid", "Dan", "Eve");

            Assert.Contains("Removed duplicate players: bob", log.Text);
            // Eve faces an empty seat in match 0/2, so she moves to column 1, index 2. Her
            // opponent there would come from the all-empty match 0/3, so she passes that bye too
            // and waits in column 2.
            Assert.Equal(new[]
            {
                new[] { "Ann", "Bob", "Cid", "Dan", "Eve", _, _, _ },
                new[] { _, _, "Eve", _ },
                new[] { _, "Eve" },
                new[] { _ },
            }, Names(m));
            // Both byes mark Eve's earlier slots Passed. Her seat in column 2 has no result yet,
            // so it stays Default.
            Assert.Equal(E_TournamentSlotState.Passed, Slot(m, 0, 4).CurrentState);
            Assert.Equal(E_TournamentSlotState.Passed, Slot(m, 1, 2).CurrentState);
            Assert.Equal(E_TournamentSlotState.Default, Slot(m, 2, 1).CurrentState);
            // Slots fed only by empty seats can never hold a player. They fade to alpha 0.35 and
            // report IsAvailable false, while every other slot keeps alpha 1.
            var never = new[] { Slot(m, 0, 5), Slot(m, 0, 6), Slot(m, 0, 7), Slot(m, 1, 3) };
            Assert.All(m.InternalSlots.SelectMany(c => c), s =>
            {
                Assert.Equal(never.Contains(s) ? 0.35f : 1f, s.GetComponent<Image>().color.a);
                Assert.Equal(!never.Contains(s), s.IsAvailable);
            });
            Assert.Same(passed, Slot(m, 0, 4).GetComponent<Image>().sprite);
            // Only the two matches with two real players are ready; Eve's next match still waits
            // for an opponent.
            Assert.Equal("0/0:Ann-Bob,0/1:Cid-Dan", Ready(m));
        }

        [Fact]
        public void Rebuild_TwiceInARow_KeepsOneSeededBracket()
        {
            var players = new[] { "A", "B", "C", "D", "E", "F" };
            // Random seeding with seed 7 and random bye placement; the same seed must give the
            // same seats on every build.
            var m = Manager(O.HorizontalRight, players).Set("seedingMode", E_TournamentSeedingMode.Random)
                .Set("randomizeByesWhenNotPowerOfTwo", true).Set("shuffleSeed", 7);
            m.gameObject.SetActive(true);
            // The second build follows at once, before any frame runs.
            m.BuildTournament();
            var first = Names(m);
            m.BuildTournament();
            EngineLoop.Step();

            // Exactly one child remains under the root and 15 slots exist (8 + 4 + 2 + 1), so
            // nothing from the first build is left beside the second.
            Assert.Equal(1, m.RootRect.childCount);
            Assert.Equal(15, m.RootRect.GetComponentsInChildren<Mn_TournamentParticipantSlot>().Length);
            // Every slot the manager keeps is alive and lies under the root, so no kept reference
            // points to a slot from the first build.
            Assert.All(m.InternalSlots.SelectMany(c => c), s => Assert.True(s != null && s.transform.IsChildOf(m.RootRect)));
            Assert.Equal(first[0], Names(m)[0]);
            // The seated names, sorted, equal the input, so each player is seated exactly once.
            // The next line shows that seed 7 did change the order.
            Assert.Equal(players, first[0].Where(n => n != _).OrderBy(n => n));
            Assert.NotEqual(players, first[0].Where(n => n != _));

            // A switch to a butterfly rebuilds on the next relayout frame.
            m.SetOrientation(O.ButterflyHorizontal);
            EngineLoop.Step();
            // A butterfly with 8 seats lays out in 7 columns: three for each half, plus the
            // centre.
            Assert.Equal((7, 1), (m.Columns, m.RootRect.childCount));
            Assert.Equal(15, m.RootRect.GetComponentsInChildren<Mn_TournamentParticipantSlot>().Length);
        }

        /// <summary>
        /// In every orientation, the direction from column 0's centroid to the final must equal the
        /// given unit vector exactly. In butterflies, the direction from the last column must be
        /// the exact opposite. Each later slot must also line up across the bracket with the
        /// midpoint of its two feeders.
        /// </summary>
        [Theory]
        [InlineData(O.HorizontalRight, 1, 0)]
        [InlineData(O.HorizontalLeft, -1, 0)]
        [InlineData(O.VerticalUp, 0, 1)]
        [InlineData(O.VerticalDown, 0, -1)]
        [InlineData(O.ButterflyHorizontal, -1, 0)]
        [InlineData(O.ButterflyVertical, 0, -1)]
        public void Orientation_RoundsAdvanceTowardTheFinal(O orientation, int fx, int fy)
        {
            var m = Built(orientation, "A", "B", "C", "D", "E", "F", "G", "H");
            var root = m.RootRect;
            Vector2 Center(Component s) => RectIn(root, s).center;
            var forward = new Vector2(fx, fy);
            // Treats ButterflyHorizontal and every enum value after it as a butterfly.
            bool butterfly = orientation >= O.ButterflyHorizontal;
            // The final is the centre column in a butterfly and the last column otherwise.
            var final = Center(Slot(m, butterfly ? m.Columns / 2 : m.Columns - 1, 0));

            var entries = butterfly ? new[] { 0, m.Columns - 1 } : new[] { 0 };
            foreach (int c in entries)
            {
                // The vector from the column's average slot centre to the final. Because its
                // normalized form must equal an axis vector exactly, the column may not be offset
                // across the axis at all; e.g. in HorizontalRight, a column 0 left of the final at
                // the same height gives (1, 0).
                var toFinal = final - m.InternalSlots[c].Select(Center).Aggregate((a, b) => a + b) / m.InternalSlots[c].Count;
                Assert.Equal(c == 0 ? forward : -forward, toFinal.normalized);
            }
            // Each later slot sits across from the midpoint of the two slots feeding it.
            var spread = new Vector2(Mathf.Abs(fy), Mathf.Abs(fx));
            // Column 0 has no feeders. In butterflies the last column has none either and the
            // centre column is skipped. Left columns are fed by column c - 1 and right columns by
            // c + 1, and slot i is fed by feeder slots 2i and 2i + 1.
            for (int c = 1; c < m.Columns - (butterfly ? 1 : 0); c++)
                for (int i = 0, f = butterfly && c > m.Columns / 2 ? c + 1 : c - 1; (!butterfly || c != m.Columns / 2) && i < m.InternalSlots[c].Count; i++)
                    Near(Vector2.Dot(spread, Center(Slot(m, f, 2 * i)) + Center(Slot(m, f, 2 * i + 1))) / 2,
                         Vector2.Dot(spread, Center(Slot(m, c, i))));
        }

        [Fact]
        public void Layout_RootFitsTheSlots_OrTheSlotsFitTheRoot()
        {
            var m = Manager(O.HorizontalRight, "A", "B", "C", "D").Set("drawConnectors", false);
            m.gameObject.SetActive(true);
            m.BuildTournament();
            EngineLoop.Step();
            var root = m.RootRect.rect;
            // Four players give 3 columns. Width is 3 x 100 slots + 2 x 80 round gaps + 24 padding
            // per side = 508. Height is 4 x 40 + 3 x 20 match gaps + 48 = 268.
            Assert.Equal(new Vector2(3 * 100 + 2 * 80 + 2 * 24, 4 * 40 + 3 * 20 + 2 * 24), root.size);
            Assert.All(m.InternalSlots.SelectMany(c => c), s => Assert.Equal(new Vector2(100, 40), RectIn(m.RootRect, s).size));
            var b = Bounds(m);
            // The union of the slots sits exactly 24 inside every edge of the root.
            Assert.Equal(MinMax(root.xMin + 24, root.yMin + 24, root.xMax - 24, root.yMax - 24), b);

            // A root that does not follow the content scales the content down into it, aligned inside the padding.
            m.Set("rootEqualsContent", false).Set("contentAlignment", Mn_TournamentManager.E_TournamentContentAlignment.TopLeft);
            // The root is shrunk to 200x150, and a few frames run so the relayout can take place.
            m.RootRect.sizeDelta = new Vector2(200, 150);
            EngineLoop.Run(3);
            b = Bounds(m);
            // Without padding the content is 460 x 220. The free width is 152 and the free height
            // 102; width is the tighter ratio, so width becomes 152 and height 152 x 220 / 460 ≈
            // 72.70.
            Near(200 - 2 * 24, b.width);
            Near(b.width * 220f / 460f, b.height);
            // The test expects the root rect to run from -100 to 100 and from -75 to 75. Top-left
            // alignment therefore puts the content's left edge at -76 and its top at 51.
            Near(-100 + 24, b.xMin);
            Near(75 - 24, b.yMax);
        }

        [Fact]
        public void Connectors_LegsLeaveTheSlotEdges_ColouredByResults()
        {
            // VerticalUp with 8 players: legs leave the top edge of each non-final slot toward the
            // next round.
            var m = Built(O.VerticalUp, "A", "B", "C", "D", "E", "F", "G", "H");
            // Each of the graphic's Segments holds one leg's start point a and its colour.
            var g = m.GetComponentInChildren<Mn_TournamentConnectorsGraphic>();
            // The final column has no outgoing leg, so the loop below stops before it.
            var starts = g.Segments.Select(s => s.a).ToList();
            // Each leg starts 8 (the gap) above its slot's top edge, less the 2 of join overlap.
            for (int c = 0; c < m.Columns - 1; c++)
                foreach (var s in m.InternalSlots[c])
                {
                    var r = RectIn(m.RootRect, s);
                    Assert.Contains(new Vector2(r.center.x, r.yMax + 8 - 2), starts);
                }
            // Each segment is a quad: 4 vertices, plus 6 indices for its two triangles.
            Assert.Equal(4 * g.Segments.Count, g.meshVertices.Length);
            Assert.Equal(6 * g.Segments.Count, g.meshIndices.Length);

            // false gives match 0/0 to its second slot, as the leg colours below show.
            m.DeclareWinner(0, 0, false);
            EngineLoop.Step();
            // A leg starts at its slot's centre plus half the 40 height, plus the gap, minus the
            // overlap: 20 + 8 - 2 = 26 above the centre.
            Color LegOf(Mn_TournamentParticipantSlot s) => g.Segments.First(seg => seg.a == (Vector2)RectIn(m.RootRect, s).center + new Vector2(0, 20 + 8 - 2)).color;
            Assert.Equal(Lost, LegOf(Slot(m, 0, 0)));
            Assert.Equal(Won, LegOf(Slot(m, 0, 1)));
            // Slot 0,2 belongs to match 0/1, which has not been played.
            Assert.Equal(Pending, LegOf(Slot(m, 0, 2)));
            // The four vertices of the first Won segment carry that colour, converted to Color32.
            var legVerts = g.meshVertices.Skip(4 * g.Segments.ToList().FindIndex(seg => seg.color == Won)).Take(4);
            Assert.All(legVerts, v => Assert.Equal((Color32)Won, v.color));
        }

        [Fact]
        public void Winners_ByClickForceAndDeclare_ClearReopensTheMatch()
        {
            var m = Built(O.HorizontalRight, "A", "B", "C", "D");
            var wins = new List<string>();
            var champions = new List<string>();
            // Both events pass a player name: wins collects every match winner, and champions
            // collects each tournament winner announced.
            m.onPlayerMatchWon.AddListener(wins.Add);
            m.onTournamentWinner.AddListener(champions.Add);
            Assert.Equal("0/0:A-B,0/1:C-D", Ready(m));

            // Clicking B wins match 0/0. The later click on A does not overturn that result, and
            // the click on B in column 1 does nothing while B has no opponent yet.
            Click(Slot(m, 0, 1));
            Click(Slot(m, 0, 0));
            Click(Slot(m, 1, 0));
            Assert.Equal(new[] { "B", _ }, Names(m)[1]);
            Assert.Equal(E_TournamentSlotState.NotPassed, Slot(m, 0, 0).CurrentState);
            Assert.Same(failed, Slot(m, 0, 0).GetComponent<Image>().sprite);
            Assert.Same(passed, Slot(m, 0, 1).GetComponent<Image>().sprite);

            // An unknown name finds no match to win. The next line shows that names are trimmed
            // and matched case-insensitively.
            Assert.False(m.ForceWinPlayer("Zed"));
            Assert.True(m.ForceWinPlayer(" c "));
            // C's win fills column 1, which makes the final match ready.
            Assert.Equal("1/0:B-C", Ready(m));
            // false gives the win to C, the second player. A second declaration on the now
            // resolved match is refused.
            Assert.True(m.DeclareWinner(1, 0, false));
            Assert.False(m.DeclareWinner(1, 0, true));
            EngineLoop.Run(3);
            Assert.Equal(new[] { "B", "C", "C" }, wins);
            // Announced once, not again on each relayout frame.
            Assert.Equal(new[] { "C" }, champions);
            Assert.Equal(E_TournamentSlotState.Passed, Slot(m, 2, 0).CurrentState);

            // Clearing match 1/0 empties the final slot, returns B's slot to Default and makes the
            // match ready again.
            Assert.True(m.ClearMatchResult(1, 0));
            Assert.Equal(_, Slot(m, 2, 0).playerName);
            Assert.False(m.IsMatchResolved(1, 0));
            Assert.Equal(E_TournamentSlotState.Default, Slot(m, 1, 0).CurrentState);
            Assert.Equal("1/0:B-C", Ready(m));
        }

        [Fact]
        public void TournamentData_AndLayoutDatabase_SetTheSlotSizes()
        {
            var data = ScriptableObject.CreateInstance<SO_TournamentData>();
            // With useTournamentData on, the asset's VerticalDown orientation and 60x30 slots
            // replace the Inspector's HorizontalRight and 100x40.
            data.data = new S_TournamentData { orientation = O.VerticalDown, slotWidth = 60, slotHeight = 30, roundGap = 10 };
            var m = Manager(O.HorizontalRight, "A", "B").Set("useTournamentData", true).Set("tournamentData", data);
            m.gameObject.SetActive(true);
            m.BuildTournament();
            Assert.Equal(new Vector2(60, 30), ((RectTransform)Slot(m, 0, 0).transform).sizeDelta);
            // In VerticalDown, the next round lies below the first.
            Assert.True(RectIn(m.RootRect, Slot(m, 1, 0)).center.y < RectIn(m.RootRect, Slot(m, 0, 0)).center.y);

            var db = ScriptableObject.CreateInstance<SO_TournamentUILayoutDatabase>();
            // The profiles are stored for VerticalDown, the orientation the data asset set.
            db.Upsert(new S_TournamentUILayoutProfile { orientation = O.VerticalDown, playersCount = 4, slotWidth = 150, slotHeight = 50 });
            db.Upsert(new S_TournamentUILayoutProfile { orientation = O.VerticalDown, playersCount = 16, slotWidth = 90, slotHeight = 20 });
            // Keyed by bracket size, 9 players round up to 16 seats, which matches the 16-player
            // profile exactly and gives 90x20.
            m.SetUILayoutDatabase(true, db, true, E_TournamentUILayoutPlayersKey.BracketSize);
            m.SetPlayers(new List<string> { "A", "B", "C", "D", "E", "F", "G", "H", "I" }, true);
            Assert.Equal(new Vector2(90, 20), m.GetSlotRect(0, 0).sizeDelta);
            // Six players by count: no exact profile and no power-of-two range holds 6, so the closest count (4) wins.
            m.SetUILayoutDatabase(true, db, true, E_TournamentUILayoutPlayersKey.PlayersCount);
            m.SetPlayers(new List<string> { "A", "B", "C", "D", "E", "F" }, true);
            Assert.Equal(new Vector2(150, 50), m.GetSlotRect(0, 0).sizeDelta);
        }

        [Fact]
        public void Snapshot_SavesSeedsAndResults_LoadRestoresTheBracket()
        {
            var data = ScriptableObject.CreateInstance<SO_TournamentData>();
            // Five players give 8 seats, 3 rounds and 4 columns, as the snapshot records.
            var m = Manager(O.HorizontalRight, "A", "B", "C", "D", "E").Set("tournamentData", data);
            m.gameObject.SetActive(true);
            m.BuildTournament();
            // B beats A in match 0/0 before the save.
            m.DeclareWinner(0, 0, false);
            var saved = Names(m);
            int saves = 0, loads = 0;
            m.onSnapshotSaved.AddListener(() => saves++);
            m.onSnapshotLoaded.AddListener(() => loads++);

            Assert.True(m.SaveMomentIntoScriptableObject());
            var snap = data.snapshot;
            Assert.Equal((8, 3, 4, O.HorizontalRight, 100f), (snap.bracketSize, snap.roundsCount, snap.columns, snap.orientation, snap.slotWidth));
            Assert.Equal(new[] { "A", "B", "C", "D", "E", "", "", "" }, snap.bracketPlayers);
            // The history holds the declared result first, then E's two byes: as first player, E
            // wins match 0/2 and then match 1/1 against empty seats.
            Assert.Equal(new[] { (0, 0, false), (0, 2, true), (1, 1, true) }, snap.commandHistory.Select(c => (c.roundIndex, c.matchIndex, c.winnerIsA)));
            Assert.True(data.HasValidSnapshot());

            // The players are replaced before loading, so the load must bring back every saved
            // seat and result.
            m.SetPlayers(new List<string> { "X", "Y" }, true);
            Assert.True(m.LoadByScriptableObject());
            EngineLoop.Step();
            Assert.Equal(saved, Names(m));
            // B's win over A is restored: A stays NotPassed, the match stays resolved, and only
            // C-D is ready.
            Assert.Equal(E_TournamentSlotState.NotPassed, Slot(m, 0, 0).CurrentState);
            Assert.True(m.IsMatchResolved(0, 0));
            Assert.Equal("0/1:C-D", Ready(m));
            Assert.Equal((1, 1), (saves, loads));
        }

        [Fact]
        public void Snapshot_Butterfly_SavesBothHalves_LoadReplaysInRoundOrder()
        {
            var data = ScriptableObject.CreateInstance<SO_TournamentData>();
            var m = Manager(O.ButterflyVertical, "A", "B", "C", "D", "E", "F").Set("tournamentData", data);
            m.gameObject.SetActive(true);
            m.BuildTournament();
            // Six players give two ready matches in column 0 and one in column 6, the right half's
            // seat column; round indices here are column indices.
            Assert.Equal("0/0:D-C,0/1:B-A,6/1:F-E", Ready(m));
            // A beats B in match 0/1, and F beats E in match 6/1.
            m.DeclareWinner(0, 1, false);
            m.DeclareWinner(6, 1, true);
            // F passes the bye in column 5 but still meets the left semifinal's winner in the final.
            Assert.Equal(("F", E_TournamentSlotState.Default), (Slot(m, 4, 0).playerName, Slot(m, 4, 0).CurrentState));
            var saved = Names(m);

            Assert.True(m.SaveMomentIntoScriptableObject());
            // Seats are saved in input order, with two empty seats filling out the bracket of 8.
            Assert.Equal(new[] { "A", "B", "C", "D", "E", "F", "", "" }, data.snapshot.bracketPlayers);

            // Loaded after the orientation and sizes changed, it comes back in the saved layout.
            m.SetOrientation(O.ButterflyHorizontal);
            // The orientation and slot width change, and the bracket is rebuilt before the load.
            m.Set("slotWidth", 60f).BuildTournament();
            Assert.True(m.LoadByScriptableObject());
            Assert.Equal(saved, Names(m));
            // The slots come back at the saved 100x40, not at the new width of 60.
            Assert.Equal(new Vector2(100, 40), m.GetSlotRect(0, 0).sizeDelta);
        }

        [Fact]
        public void Butterfly_WithOnePlayer_SeatsHimOnTheLeftFacingAnEmptyRight()
        {
            // A single player gives three columns. After more frames, A has still not moved into
            // the final.
            var m = Built(O.ButterflyHorizontal, "A");
            EngineLoop.Run(3);
            Assert.Equal(new[] { new[] { "A" }, new[] { _ }, new[] { _ } }, Names(m));
        }

        GameObject parked;

        /// <summary>The setup screen: the controller, its rows' pool (a Mn_TournamentPlayer row template) and the row list.</summary>
        Mn_TournamentController Controller(Mn_TournamentManager m, out Mn_VerticalAutoResize list)
        {
            // The row template the pool copies; the private nickname field on each row holds that
            // row's player name.
            var row = new GameObject("Row", typeof(RectTransform)).AddComponent<Mn_TournamentPlayer>();
            parked = new GameObject("Parked");
            // A pool of 2 with separate parents for rows in use and rows parked; parked is kept so
            // tests can check where released rows go.
            var pooler = Host.Add<Mn_Pooler>().Set("poolableObject", row.gameObject).Set("poolStack", 2)
                .Set("activeParent", new GameObject("Active")).Set("deactiveParent", parked);
            pooler.gameObject.SetActive(true);
            // The row list the controller fills.
            list = new GameObject("Players", typeof(RectTransform)).AddComponent<Mn_VerticalAutoResize>();
            var c = Host.Add<Mn_TournamentController>().Set("pooler", pooler).Set("verticalAutoResize", list).Set("tournamentManager", m);
            c.gameObject.SetActive(true);
            return c;
        }

        /// <summary>
        /// Reads each row's nickname from its private field, in list order.
        /// </summary>
        static string[] Rows(Mn_VerticalAutoResize list) => list.GetAllItems().Select(r => r.GetComponent<Mn_TournamentPlayer>().Get<string>("nickname")).ToArray();

        static void Add(Mn_TournamentController c, params string[] names)
        {
            // Each name goes through the same two calls as typing a nickname and pressing add.
            foreach (var n in names) { c.ChangeNewNickname(n); c.AddPlayer(); }
        }

        [Fact]
        public void Controller_AddsRemovesAndClearsPlayerRows()
        {
            var c = Controller(null, out var list);
            // " Ann " is trimmed, and "ann" is refused as a repeat.
            Add(c, " Ann ", "ann");
            // The number follows the rows already listed: with one row, the new player is Player
            // 2.
            c.AddAutoNumberedPlayer();
            // A blank name adds no row.
            Add(c, "Cid", " ");
            Assert.Equal(new[] { "Ann", "Player 2", "Cid" }, Rows(list));

            // A row's own Clear removes the row from the list and its player from the controller.
            list.GetAllItems()[0].GetComponent<Mn_TournamentPlayer>().Clear();
            Assert.False(c.HasPlayer("ANN"));
            Assert.Equal(new[] { "Player 2", "Cid" }, Rows(list));

            // Cleared rows go back to the pool's parking parent, ready for the next add.
            var rows = list.GetAllItems();
            // ClearPlayers empties the row list, but the Generate test shows the names themselves
            // stay with the controller.
            c.ClearPlayers();
            Assert.Empty(list.GetAllItems());
            Assert.All(rows, r => Assert.Same(parked.transform, r.transform.parent));
            Add(c, "Dan", "Eve");
            rows = list.GetAllItems();
            // This clear also resets each row's nickname to the empty name and forgets the
            // players.
            c.ClearPlayersListAndUI_ClearAll();
            Assert.All(rows, r => Assert.Equal((_, parked.transform), (r.GetComponent<Mn_TournamentPlayer>().Get<string>("nickname"), r.transform.parent)));
            Assert.False(c.HasPlayer("Dan"));
        }

        [Fact]
        public void Controller_MaxAndNumberOfPlayers_LimitTheSetup()
        {
            var c = Controller(null, out var list);
            // Five players need a bracket of 8, the next power of two. A string that does not
            // parse leaves the bracket as it was.
            c.SetNumberOfPlayersFromString("5");
            Assert.Equal(8, c.BracketSize);
            c.SetNumberOfPlayersFromString("five");
            Assert.Equal(8, c.BracketSize);
            // A limit of 3 caps the 5 players, so the bracket drops to 4.
            c.SetMaxPlayers(3);
            Assert.Equal(4, c.BracketSize);

            // Only three rows fit under the limit, so D is refused.
            Add(c, "A", "B", "C", "D");
            Assert.Equal(new[] { "A", "B", "C" }, Rows(list));
            // A limit that does not parse changes nothing. A limit of 2 drops the rows beyond it,
            // and the bracket becomes 2.
            c.SetMaxPlayersFromString("two");
            c.AddAutoNumberedPlayer();
            c.SetMaxPlayersFromString("2");
            Assert.Equal(new[] { "A", "B" }, Rows(list));
            Assert.Equal(2, c.BracketSize);
            // After an empty string the limit of 2 no longer holds, so a third row, Player 3, is
            // added.
            c.SetMaxPlayersFromString("");
            c.AddAutoNumberedPlayer();
            Assert.Equal(new[] { "A", "B", "Player 3" }, Rows(list));
        }

        [Fact]
        public void Controller_ValidatesTheSetup_AndCyclesOrientations()
        {
            // Each check reports its own message, starting with a missing manager.
            Assert.Equal("TournamentManager is not assigned!", Controller(null, out var l).ValidateConfiguration());
            var c = Controller(Manager(O.HorizontalRight), out var l2).Set("numberOfPlayers", 0);
            Assert.Equal("Number of players must be greater than 0!", c.ValidateConfiguration());
            // Nine players over a maximum of 4 fail.
            c.Set("numberOfPlayers", 9).Set("maxPlayers", 4);
            Assert.Equal("Number of players (9) exceeds maximum (4)!", c.ValidateConfiguration());

            var db = ScriptableObject.CreateInstance<SO_TournamentUILayoutDatabase>();
            db.Upsert(new S_TournamentUILayoutProfile { orientation = O.VerticalDown, playersCount = 4 });
            // A maximum of 0 lets the 9 players through, but the default orientation, VerticalUp,
            // has no profile.
            c.Set("maxPlayers", 0).Set("layoutDatabase", db);
            Assert.Equal("No layout found in database for orientation=VerticalUp, players=9 (bracket size=16)!", c.ValidateConfiguration());
            c.NextOrientation();
            Assert.Equal(O.VerticalDown, c.Orientation);
            // With only a 4-player VerticalDown profile, 9 players still pass, so a profile for
            // the orientation is found.
            Assert.Equal("", c.ValidateConfiguration());
            c.SetNumberOfPlayers(1);
            // Four steps back from VerticalDown land on ButterflyVertical, so the cycle wraps
            // around.
            c.PreviousOrientation(); c.PreviousOrientation(); c.PreviousOrientation(); c.PreviousOrientation();
            Assert.Equal(O.ButterflyVertical, c.Orientation);
        }

        [Fact]
        public void Controller_Generate_BuildsTheBracketFromTheSetup()
        {
            // The manager starts with no players; Generate supplies them.
            var m = Manager(O.HorizontalRight);
            m.gameObject.SetActive(true);
            var db = ScriptableObject.CreateInstance<SO_TournamentUILayoutDatabase>();
            // Only VerticalUp has a profile, at 150x50.
            db.Upsert(new S_TournamentUILayoutProfile { orientation = O.VerticalUp, playersCount = 4, slotWidth = 150, slotHeight = 50 });
            var c = Controller(m, out var l).Set("layoutDatabase", db);
            int generated = 0;
            var failures = new List<string>();
            c.onTournamentGenerated.AddListener(() => generated++);
            c.onTournamentGenerationFailed.AddListener(failures.Add);
            Add(c, "Ann", "Bob", "Cid");

            c.Generate();
            Assert.Equal(1, generated);
            // The names reach the manager and are all seated, the profile sizes the slots, and
            // VerticalUp places the final above column 0.
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, m.PlayerNames);
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Names(m)[0].Where(n => n != _).OrderBy(n => n));
            Assert.Equal(new Vector2(150, 50), m.GetSlotRect(0, 0).sizeDelta);
            Assert.True(RectIn(m.RootRect, Slot(m, 2, 0)).center.y > RectIn(m.RootRect, Slot(m, 0, 0)).center.y);

            // ClearPlayers empties the rows but keeps the three names.
            c.ClearPlayers();
            c.SetNumberOfPlayers(5);
            c.NextOrientation();
            c.Generate();
            // VerticalDown has no profile, so generation fails with the validation message and the
            // generated count stays 1.
            Assert.Equal("No layout found in database for orientation=VerticalDown, players=5 (bracket size=8)!", failures.Single());
            c.PreviousOrientation();
            c.Generate();
            // Back on VerticalUp, the three kept names are padded with numbered players up to 5.
            Assert.Equal(new[] { "Ann", "Bob", "Cid", "Player 4", "Player 5" }, m.PlayerNames);
            Assert.Equal(2, generated);
        }
    }
}
