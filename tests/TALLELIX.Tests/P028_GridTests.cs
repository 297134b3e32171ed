/*
 * Tests the grid components by building square, hexagon and pentagon grids, then checking tile
 * placement, scale and colliders, and the pathfinding map that sits beside each 3D grid. The Grid
 * helper configures a Mn_Grid3D through named Set calls and adds a Mn_GridMap to the same
 * GameObject. It then activates the object and runs engine frames, so both the tiles and the map's
 * graph exist before any assertion. Tests that edit tile flags call map.Rebuild before asking for
 * paths. The last test lays out a Mn_Grid2D as UI tiles under a RectTransform.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.GameplaySystems.GridSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P028_GridTests : EngineTest
    {
        /// <summary>
        /// A cellSize of 2x2 with spacing (1,0) gives a horizontal step of 3 and a vertical step of
        /// 2, and the position assertions below are written in those steps.
        /// </summary>
        static (Mn_Grid3D grid, Mn_GridMap map) Grid(E_TileShape shape, int rows, int columns)
        {
            var grid = Host.Add<Mn_Grid3D>().Set("shape", shape).Set("rows", rows).Set("columns", columns)
                .Set("cellSize", new Vector2(2, 2)).Set("spacing", new Vector2(1, 0));
            var map = grid.gameObject.AddComponent<Mn_GridMap>();
            // Activation comes after every Set call and after the map is added, so the grid
            // generates with these values and the map is present when it does.
            grid.gameObject.SetActive(true);
            // Two frames are run before returning, and every test expects tiles and graph to be
            // ready by then.
            EngineLoop.Run(2);
            return (grid, map);
        }

        /// <summary>
        /// Single throws when no tile, or more than one tile, carries the index, so each lookup
        /// also checks that indices are unique.
        /// </summary>
        static Vector3 TileAt(Mn_Grid3D grid, int r, int c) => grid.GetAllTiles().Single(t => t.Index.Equals(new S_GridIndex(r, c))).transform.localPosition;

        [Fact]
        public void Grid3D_BuildsScaledTilesInRowsForEachShape()
        {
            var square = Grid(E_TileShape.Square, 2, 3).grid;
            var hex = Grid(E_TileShape.Hexagon, 2, 3).grid;
            var penta = Grid(E_TileShape.Pentagon, 2, 3).grid;
            // stepX is cellSize.x plus spacing.x (2 + 1 = 3), and stepY is cellSize.y alone
            // because spacing.y is 0.
            float stepX = 2 + 1, stepY = 2;

            Assert.Equal(6, square.GetAllTiles().Count);
            // Row 1, column 2 on the square grid gives x = 2 * 3 = 6 and z = -1 * 2 = -2, so rows
            // advance toward negative z while y stays 0.
            Assert.Equal(new Vector3(2 * stepX, 0, -stepY), TileAt(square, 1, 2));
            // An odd hexagon row shifts half a step right (x = 1.5), and hexagon rows are only
            // 0.75 of stepY apart (z = -1.5).
            Assert.Equal(new Vector3(0.5f * stepX, 0, -0.75f * stepY), TileAt(hex, 1, 0));
            // An odd pentagon row shifts a quarter step (x = 0.75) but keeps the full row step (z
            // = -2).
            Assert.Equal(new Vector3(0.25f * stepX, 0, -stepY), TileAt(penta, 1, 0));
            Assert.Equal(new Vector3(0, 0, 0), TileAt(hex, 0, 0));
            var tile = square.GetAllTiles()[0];
            Assert.Equal(square.transform, tile.transform.parent);
            // Each tile is scaled by the cell size (2 on all three axes) and parented directly
            // under the grid.
            Assert.Equal(Vector3.one * 2, tile.transform.localScale);
            Assert.NotNull(tile.GetComponent<BoxCollider>());
        }

        [Fact]
        public void Map_FindsCheapestPathAroundWallsAndCosts_WithAStarAndDijkstra()
        {
            var (grid, map) = Grid(E_TileShape.Square, 4, 5);
            // Columns 2 of rows 0 and 1 become walls, which cuts the direct route along row 0.
            for (int r = 0; r < 2; r++) { map.TryGetTile(new S_GridIndex(r, 2), out var wall); wall.Traversable = false; }
            map.TryGetTile(new S_GridIndex(2, 2), out var mud);
            // A cost of 10 on (2,2) makes the 8-step route along row 2 dearer than the 10-step
            // detour through row 3.
            mud.TraversalCost = 10;
            // Rebuild is needed after the flag and cost edits so the graph picks them up before
            // searching.
            map.Rebuild();

            var start = new S_GridIndex(0, 0);
            var end = new S_GridIndex(0, 4);
            foreach (var algorithm in new[] { E_PathAlgorithm.AStar, E_PathAlgorithm.Dijkstra })
            {
                Assert.True(map.TryFindPath(start, end, algorithm, out var path));
                Assert.Equal(start, path[0]);
                Assert.Equal(end, path[path.Count - 1]);
                // The expected route goes down 3 rows, across 4 columns and up 3 rows, which is 10
                // steps or 11 tiles counting the start.
                Assert.Equal(3 + 4 + 3 + 1, path.Count);
                // Every consecutive pair differs by exactly one row or one column, so the square
                // map links only orthogonal neighbours.
                for (int i = 1; i < path.Count; i++)
                    Assert.Equal(1, System.Math.Abs(path[i].r - path[i - 1].r) + System.Math.Abs(path[i].c - path[i - 1].c));
                Assert.Contains(new S_GridIndex(3, 2), path);
            }
        }

        [Fact]
        public void Map_RefusesBlockedOrMissingEnds_AndRebuildsWhenTheGridChanges()
        {
            var (grid, map) = Grid(E_TileShape.Square, 2, 2);
            map.TryGetTile(new S_GridIndex(1, 1), out var blocked);
            blocked.Traversable = false;
            map.TryGetTile(new S_GridIndex(0, 1), out var noNode);
            noNode.CreateNodeInMap = false;
            map.Rebuild();

            var origin = new S_GridIndex(0, 0);
            // A non-traversable end tile makes the search fail, and the out path is then null.
            Assert.False(map.TryFindPath(origin, new S_GridIndex(1, 1), E_PathAlgorithm.AStar, out var none));
            Assert.Null(none);
            // An end tile with CreateNodeInMap off has no node and fails in the same way.
            Assert.False(map.TryFindPath(origin, new S_GridIndex(0, 1), E_PathAlgorithm.AStar, out _));
            // When start equals end, the result is a one-tile path, and the test expects this here
            // even on the non-traversable tile.
            Assert.True(map.TryFindPath(new S_GridIndex(1, 1), new S_GridIndex(1, 1), E_PathAlgorithm.Dijkstra, out var self));
            Assert.Single(self);

            // After widening to 3 columns, Generate plus two frames lets the map follow the new
            // tiles without an explicit Rebuild.
            grid.Set("columns", 3);
            grid.Generate();
            EngineLoop.Run(2);
            Assert.True(map.TryFindPath(origin, new S_GridIndex(1, 2), E_PathAlgorithm.AStar, out var wider));
            // All three 3-step routes to (1,2) cross (0,1) or (1,1), so a 4-tile path shows the
            // regenerated tiles no longer carry the old flags.
            Assert.Equal(4, wider.Count);
        }

        [Fact]
        public void Map_LinksPentagonDiagonals_AndNeverDoublesAnEdge()
        {
            var penta = Grid(E_TileShape.Pentagon, 3, 3).map;
            Assert.True(penta.TryFindPath(new S_GridIndex(1, 1), new S_GridIndex(0, 2), E_PathAlgorithm.AStar, out var diagonal));
            // Two tiles means (1,1) and (0,2) are direct neighbours, so the pentagon map links
            // this diagonal.
            Assert.Equal(2, diagonal.Count);

            foreach (var map in new[] { penta, Grid(E_TileShape.Hexagon, 3, 3).map, Grid(E_TileShape.Square, 3, 3).map })
                foreach (var node in map.Get<GridGraph>("_graph").GetNodeList())
                {
                    // Other returns the edge's far end seen from the node, so the list holds the
                    // node's neighbours.
                    var others = node.edges.Select(e => e.Other(node)).ToList();
                    // No node may be linked to itself, and no neighbour may appear twice through
                    // duplicate edges.
                    Assert.DoesNotContain(node, others);
                    Assert.Equal(others.Count, others.Distinct().Count());
                }
        }
    

        [Fact]
        public void Grid2D_LaysUiTilesDownwardFromTheRoot_AndSizesTheRootToFit()
        {
            var grid = Host.Add<Mn_Grid2D>().Set("shape", E_TileShape.Hexagon).Set("rows", 3).Set("columns", 2)
                .Set("cellSize", new Vector2(40, 20)).Set("spacing", new Vector2(10, 0));
            grid.gameObject.SetActive(true);
            EngineLoop.Step();
            float stepX = 40 + 10, stepY = 20;

            var root = Assert.IsType<RectTransform>(grid.transform);
            // The root width is 2 columns of 50 (100), and the height is 3 rows of 20 at the 0.75
            // hexagon spacing (45).
            Assert.Equal(new Vector2(2 * stepX, 3 * stepY * 0.75f), root.sizeDelta);
            var tiles = grid.GetAllTiles();
            Assert.Equal(6, tiles.Count);
            var odd = (RectTransform)tiles.Single(t => t.Index.Equals(new S_GridIndex(1, 1))).transform;
            Assert.Equal(root, odd.parent);
            // Tile (1,1) sits at x = 50 + 25 = 75 because of the odd-row half shift, and at y =
            // -15 because the UI grows downward from the root.
            Assert.Equal(new Vector2(1.5f * stepX, -0.75f * stepY), odd.anchoredPosition);
            Assert.Equal(new Vector2(40, 20), odd.sizeDelta);
            // The tile Images are expected not to be raycast targets.
            Assert.False(odd.GetComponent<Image>().raycastTarget);
        }
    }
}
