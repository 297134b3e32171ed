/*
 * Tests the tris game managers (Classic, Ultimate, Sliding and Matriosca) through TryPlaceSign
 * calls and the events they raise. Game sets up a fresh manager with an empty or given board, logs
 * win, draw and placement events into shared lists, and starts a session where Anna with sign x
 * moves first. Refused presses leave the turn unchanged, so each pressed sequence alternates
 * players only on accepted moves. A final theory plays every variant against the AI at each level
 * until exactly one end event occurs.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.GameplaySystems.TrisSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace TALLELIX.Tests
{
    public class P032_TrisTests : EngineTest
    {
        readonly SO_CharacterSign x, o;
        readonly List<string> ended = new List<string>();
        readonly List<int> placed = new List<int>();

        public P032_TrisTests()
        {
            x = ScriptableObject.CreateInstance<SO_CharacterSign>();
            o = ScriptableObject.CreateInstance<SO_CharacterSign>();
            // Each sign names the other as its opponent.
            x.opponentSign = o;
            o.opponentSign = x;
        }

        T Game<T>(int cells = 9, E_MatchType type = E_MatchType.OneVersusOne, E_IADifficult level = E_IADifficult.Facile,
            SO_CharacterSign[] board = null) where T : Mn_GameManager
        {
            // The lists are cleared so that one test can start several games in a row.
            ended.Clear();
            placed.Clear();
            var gm = Host.Add<T>().Set("_signs", board ?? new SO_CharacterSign[cells]);
            gm.Get<UnityEvent<string>>("onWin").AddListener(n => ended.Add("win " + n));
            gm.Get<UnityEvent>("onDraw").AddListener(() => ended.Add("draw"));
            gm.Get<UnityEvent<int, Sprite>>("onSetSign").AddListener((i, s) => placed.Add(i));
            // OnValidate is called by hand for the Matriosca manager before activation.
            if (gm is Mn_Matriosca_GameManager) gm.Call("OnValidate");
            gm.gameObject.SetActive(true);
            gm.StartGame(new S_GameSessionSettings
            {
                matchType = type, iaDifficulty = level, starter = E_Starter.First,
                signCharacter1 = x, signCharacter2 = o, nicknameCharacter1 = "Anna", nicknameCharacter2 = "Bruno"
            });
            return gm;
        }

        /// <summary>
        /// Every cell is tried in order, and a refused cell simply passes to the next one with the
        /// same player still to move.
        /// </summary>
        static void Press(Mn_GameManager gm, params int[] cells) { foreach (var c in cells) gm.TryPlaceSign(c); }

        SO_CharacterSign[] Board(Mn_GameManager gm) => gm.Get<SO_CharacterSign[]>("_signs");

        [Fact]
        public void Classic_RowWins_FullBoardDraws_OccupiedCellRefused()
        {
            var gm = Game<Mn_Classic_GameManager>();
            // Anna plays 0, the second 0 is refused, Bruno plays 3, Anna 1, Bruno 4, and Anna 2
            // completes the top row; the press on 5 after the win is ignored.
            Press(gm, 0, 0, 3, 1, 4, 2, 5);
            Assert.Equal(new[] { "win Anna" }, ended);
            Assert.Equal(new SO_CharacterSign[] { x, x, x, o, o, null, null, null, null }, Board(gm));

            gm = Game<Mn_Classic_GameManager>();
            // This fills x o x / x o o / o x x, a full board with no line, so the game is a draw.
            Press(gm, 0, 1, 2, 4, 3, 5, 7, 6, 8);
            Assert.Equal(new[] { "draw" }, ended);
        }

        [Fact]
        public void Ultimate_RowOfSubGridsWins_AllSubGridsDrawnDraws_RefusedMoveLocksNothing()
        {
            var gm = Game<Mn_Ultimate_GameManager>(81);
            Press(gm, 0, 3, 1, 4, 2);                  // Anna takes sub-grid 0
            Press(gm, 12, 9, 9, 13, 10, 27, 15, 11);   // occupied 9 and 27 outside locked sub-grid 1 are refused
            // Bruno plays 21, 22 and 24 while Anna takes 18, 19 and 20, winning sub-grid 2 and
            // completing the row of sub-grids 0, 1 and 2.
            Press(gm, 21, 18, 22, 19, 24, 20);
            Assert.Equal(new[] { "win Anna" }, ended);

            gm = Game<Mn_Ultimate_GameManager>(81);
            int[] drawn = { 0, 1, 2, 4, 3, 5, 7, 6, 8 };
            // Each sub-grid g replays the same drawn sequence offset by g * 9, covering every one
            // of the 81 cells once.
            for (int g = 0; g < 9; g++) Press(gm, drawn.Select(c => g * 9 + c).ToArray());
            Assert.Equal(new[] { "draw" }, ended);
            Assert.Equal(81, placed.Distinct().Count());

            var board = new SO_CharacterSign[81];
            board[0] = o;
            gm = Game<Mn_Ultimate_GameManager>(board: board);
            Press(gm, 0, 10);
            // The pre-filled cell 0 is refused without any event, and the move to 10 in sub-grid 1
            // is still accepted.
            Assert.Equal(new[] { 10 }, placed);
        }

        [Fact]
        public void Sliding_AfterThreeSignsEach_MovingOwnSignCompletesALine()
        {
            var gm = Game<Mn_Sliding_GameManager>();
            // Anna places 0, 3 and 8 while Bruno places 1, 4 and 2.
            Press(gm, 0, 1, 3, 4, 8, 2);
            Press(gm, 8, 4, 6);                        // select 8, occupied 4 is refused, move to 6
            Assert.Equal(new[] { "win Anna" }, ended);
            Assert.Equal(new SO_CharacterSign[] { x, o, o, x, o, null, x, null, null }, Board(gm));
            // A slide raises onSetSign for the destination 6 and then for the vacated 8.
            Assert.Equal(new[] { 6, 8 }, placed.Skip(6));
        }

        [Fact]
        public void Matriosca_BiggerSignsCover_DiagonalWins_RunningOutOfSignsDraws()
        {
            var gm = Game<Mn_Matriosca_GameManager>();
            // The size is selected before every attempt, because a refused attempt must not keep a
            // size chosen for the other player.
            void Play(int size, int cell) { gm.SelectSignSize(size); gm.TryPlaceSign(cell); }
            Play(0, 4); Play(0, 4); Play(1, 4);        // an equal size cannot cover: Bruno covers with a bigger one
            Play(0, 0); Play(0, 1); Play(2, 4); Play(1, 2);
            Play(2, 8); Play(0, 8);                    // Anna's only big sign is used up
            Assert.Equal(new[] { "win Anna" }, ended);
            // Cell 4 appears three times because it is covered twice, while Anna's refused large
            // sign on 8 leaves no entry.
            Assert.Equal(new[] { 4, 4, 0, 1, 4, 2, 8 }, placed);

            gm = Game<Mn_Matriosca_GameManager>();
            // Each player places three small, two medium and one large sign, leaving Anna on 0, 3,
            // 4 and Bruno on 1, 2, 5 with no line, which the test expects to end as a draw.
            foreach (var (size, cell) in new[] { (0, 0), (0, 1), (0, 2), (0, 3), (0, 4), (0, 5), (1, 3), (1, 0), (1, 1), (1, 2), (2, 0), (2, 1) })
                Play(size, cell);
            Assert.Equal(new[] { "draw" }, ended);
        }

        [Theory]
        [InlineData(E_IADifficult.Facile)]
        [InlineData(E_IADifficult.Normale)]
        [InlineData(E_IADifficult.Difficile)]
        public void AgainstTheAI_EveryVariantReachesALegalEnd(E_IADifficult level)
        {
            // The seed makes the AI's choices repeatable.
            Random.InitState(8);
            void PlayOut(Mn_GameManager gm, int cells)
            {
                // The loop sweeps every cell, largest size first, for up to 100 rounds until an
                // end event, and refused attempts change nothing.
                for (int round = 0; round < 100 && ended.Count == 0; round++)
                    for (int c = 0; c < cells && ended.Count == 0; c++)
                        for (int size = 2; size >= 0; size--)
                        {
                            (gm as Mn_Matriosca_GameManager)?.SelectSignSize(size);
                            gm.TryPlaceSign(c);
                        }
                Assert.Single(ended);
            }

            var classic = Game<Mn_Classic_GameManager>(9, E_MatchType.OneVersusAI, level);
            PlayOut(classic, 9);
            Assert.Equal(placed.Count, placed.Distinct().Count());
            // The AI answers each human move, so o holds half the placements rounded down; for
            // example, a human win on the 7th placement leaves 3.
            Assert.Equal(placed.Count / 2, Board(classic).Count(s => s == o));
            PlayOut(Game<Mn_Ultimate_GameManager>(81, E_MatchType.OneVersusAI, level), 81);
            Assert.Equal(placed.Count, placed.Distinct().Count());
            // Sliding and Matriosca reuse cells by moving or covering signs, so only a single end
            // is checked for them.
            PlayOut(Game<Mn_Sliding_GameManager>(9, E_MatchType.OneVersusAI, level), 9);
            PlayOut(Game<Mn_Matriosca_GameManager>(9, E_MatchType.OneVersusAI, level), 9);
        }
    }
}
