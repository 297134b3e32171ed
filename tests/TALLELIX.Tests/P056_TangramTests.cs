/*
 * Builds a tangram board whose two-part piece lines up with tiles 0 and 1 and feeds overlaps to
 * the parts as OnTriggerStay2D and OnTriggerExit2D messages, with no physics. The tests follow the
 * piece as it is taken to the "front" object, snapped onto free tiles, released, and then locked
 * into its combination. They also check rotation and holding, partial overlap, and leaving a tile
 * outside the grid.
 */
using System;
using System.Collections.Generic;
using TALLELIX.UIModule.TangramSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P056_TangramTests : EngineTest
    {
        readonly Mn_TangramTile[] tiles = new Mn_TangramTile[4];
        readonly Mn_TangramPart[] parts = new Mn_TangramPart[2];
        readonly Mn_TangramElement piece;
        readonly GameObject board;
        /// <summary>
        /// Counters for the listeners: grid full, correct placement, take and hold.
        /// </summary>
        int allOccupied, positioned, taken, held;

        // Tiles 0 and 1 form the "square" combination, 2 is locked from the start, 3 lies outside the grid; the piece has two parts 100 apart.
        public P056_TangramTests()
        {
            board = new GameObject("board");
            // Taking the piece moves it under this "front" object, and a snap puts it back under
            // board, as the first test asserts.
            Host.Add<FrontUi>("front").Set("otherGameObject", board).gameObject.SetActive(true);
            var grid = Host.Add<Mn_TangramGrid>("grid");
            Vector3[] at = { new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(200, 0, 0), new Vector3(0, 100, 0) };
            for (int i = 0; i < 4; i++)
            {
                tiles[i] = Host.Add<Mn_TangramTile>("tile" + i, i < 3 ? grid.transform : null).Set("permanentLocked", i == 2);
                tiles[i].gameObject.AddComponent<BoxCollider2D>();
                tiles[i].transform.position = at[i];
                tiles[i].gameObject.SetActive(true);
            }
            // The combination's identifier matches the piece's identifier set below.
            grid.tilesCombinations.Add(new S_TilesCombination { tiles = new List<Mn_TangramTile> { tiles[0], tiles[1] }, identifier = "square" });
            grid.onAllTilesOccupied.AddListener(() => allOccupied++);
            grid.gameObject.SetActive(true);

            piece = Host.Add<Mn_TangramElement>("square", board.transform).Set("identifier", "square");
            piece.Set("moveToAveragePosition", piece.gameObject.AddComponent<Mn_MoveToAveragePosition>());
            piece.gameObject.AddComponent<RotateOnClick>().onHoldEvent.AddListener(() => held++);
            piece.transform.position = new Vector3(50, 30, 0);
            for (int i = 0; i < 2; i++)
            {
                parts[i] = new GameObject("part" + i).AddComponent<Mn_TangramPart>();
                parts[i].transform.SetParent(piece.transform, false);
                // Local x of -50 and 50 around the piece at x = 50 put the parts at world x 0 and
                // 100, over tiles 0 and 1 but 30 units above them.
                parts[i].transform.localPosition = new Vector3(i * 100 - 50, 0, 0);
            }
            piece.onTakeEvent.AddListener(() => taken++);
            // Listeners run in this order on a take: count, move to front, then release any tiles
            // the piece holds.
            piece.onTakeEvent.AddListener(piece.AddInFront);
            piece.onTakeEvent.AddListener(piece.ReleaseTiles);
            piece.onSnapEvent.AddListener(piece.RemoveFromFront);
            piece.onPositionedCorrectlyEvent.AddListener(() => positioned++);
            piece.gameObject.SetActive(true);
            EngineLoop.Step();
        }

        /// <summary>
        /// Sends the message a physics overlap would raise, with the tile's collider as its
        /// argument.
        /// </summary>
        void Over(int part, int tile) => parts[part].SendMessage("OnTriggerStay2D", tiles[tile].GetComponent<Collider2D>());

        [Fact]
        public void PieceSnapsOntoFreeTiles_IsReleasedWhenTaken_LocksItsCombination_AndFillsTheGrid()
        {
            piece.HandleOnMouseDown();
            Assert.Equal("front", piece.transform.parent.name);
            Over(0, 0); Over(1, 1);
            // Both parts report free tiles, so the snap works and moves the piece so that part 1
            // lands exactly on tile 1.
            piece.TryToSnap();
            Assert.True(piece.IsSnappedToGrid());
            Assert.True(tiles[0].IsOccupied() && tiles[1].IsOccupied());
            Assert.Equal(tiles[1].transform.position, parts[1].transform.position);
            // allOccupied is 1 though tile 2 was never filled, so the grid counts its locked tile
            // as full.
            Assert.Equal((board.transform, 1), (piece.transform.parent, allOccupied));

            piece.HandleOnMouseDown();
            // Taking a snapped piece frees both tiles and clears the element they held.
            Assert.False(piece.IsSnappedToGrid() || tiles[0].IsOccupied() || tiles[1].IsOccupied());
            Assert.Null(tiles[0].GetTangramElement());

            Over(0, 0); Over(1, 1);
            piece.TryToSnap();
            // After the second snap and two frames, both tiles in the combination are permanently
            // locked and the grid full event has fired again.
            EngineLoop.Run(2);
            Assert.True(tiles[0].IsPermanentLocked() && tiles[1].IsPermanentLocked());
            Assert.Equal((1, 2), (positioned, allOccupied));
            // Three presses in all but taken is 2, so once the piece is locked a press no longer
            // raises the take event.
            piece.HandleOnMouseDown();
            Assert.Equal(2, taken);
        }

        [Fact]
        public void PartialOverlapDoesNotSnap_ClickRotatesAndReleases_HoldDoesNot()
        {
            var rotate = piece.GetComponent<RotateOnClick>();
            // One part over a tile is not enough: the snap is refused and the tile stays free.
            Over(0, 0);
            piece.TryToSnap();
            Assert.False(piece.IsSnappedToGrid() || tiles[0].IsOccupied());

            rotate.HandleOnMouseDown();
            rotate.HandleOnMouseUp();
            // A short click rotates the piece by 90 degrees about z.
            Assert.Equal(90f, piece.transform.eulerAngles.z, 3);
            Over(1, 1);
            piece.TryToSnap();
            // Rotated by 90 degrees, the piece still does not snap though both parts report tiles
            // 0 and 1.
            Assert.False(piece.IsSnappedToGrid());

            rotate.HandleOnMouseDown();
            // Ten frames down count as a hold: the hold event fires once and the angle stays at
            // 90, with no second rotation.
            EngineLoop.Run(10);
            rotate.HandleOnMouseUp();
            Assert.Equal((1, 90f), (held, Mathf.Round(piece.transform.eulerAngles.z)));
        }

        [Fact]
        public void LeavingAnotherTile_KeepsThePartsTile_AndAFailedSnapLeavesNoTileOccupied()
        {
            // Part 0 reports both tile 0 and tile 3, which is outside the grid.
            Over(0, 0); Over(0, 3);
            Assert.Throws<NullReferenceException>(piece.TryToSnap);
            // After the throw neither tile is left occupied.
            Assert.False(tiles[0].IsOccupied() || tiles[3].IsOccupied());

            // After leaving tile 3, part 0 still has tile 0; part 1 enters tile 3, then tile 1,
            // then leaves 3, so the snap works.
            parts[0].SendMessage("OnTriggerExit2D", tiles[3].GetComponent<Collider2D>());
            Over(1, 3); Over(1, 1);
            parts[1].SendMessage("OnTriggerExit2D", tiles[3].GetComponent<Collider2D>());
            piece.TryToSnap();
            Assert.True(piece.IsSnappedToGrid());
            Assert.Equal(tiles[1].transform.position, parts[1].transform.position);
        }
    }
}
