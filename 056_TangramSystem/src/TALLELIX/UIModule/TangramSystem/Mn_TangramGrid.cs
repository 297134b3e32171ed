/*
 * Holds a board's tiles and checks each frame whether pieces sit on their target tile sets. Each
 * S_TilesCombination pairs tiles with the identifier of the element that belongs there. Tiles
 * report occupancy through SetOccupied, which updates occupiedTiles and raises onAllTilesOccupied
 * when all tiles that are not permanently locked are occupied. Update runs CheckTiles, which locks
 * each combination fully owned by one element with the matching identifier, fires that element's
 * onPositionedCorrectlyEvent, and drops the combination.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UIModule.TangramSystem
{
    [System.Serializable]
    public struct S_TilesCombination
    {
        /// <summary>
        /// CheckTiles reads the first entry, so each list must be non-empty.
        /// </summary>
        public List<Mn_TangramTile> tiles;
        [UtilitySystems.CopyPasteSystem.CopyPaste]
        public string identifier;
    }

    public class Mn_TangramGrid : MonoBehaviour
    {
        private List<Mn_TangramTile> tiles = new List<Mn_TangramTile>();
        private List<Mn_TangramTile> occupiedTiles = new List<Mn_TangramTile>();

        [SerializeField]
        public UnityEvent onAllTilesOccupied = new UnityEvent();

        [SerializeField]
        public List<S_TilesCombination> tilesCombinations = new List<S_TilesCombination>();

        protected void Awake()
        {
            // Controllo che tutte le combinazioni di tiles siano corrette
            // Controllare che lo stesso tiles non sia presente in più combinazioni

            List<Mn_TangramTile> checkedTiles = new List<Mn_TangramTile>();
            // The duplicate check only logs. The break ends the scan of that one combination, and
            // nothing is removed.
            foreach (S_TilesCombination tileCombination in tilesCombinations)
            {
                foreach (Mn_TangramTile tile in tileCombination.tiles)
                {
                    if (checkedTiles.Contains(tile))
                    {
                        Debug.LogError("Multiple tiles for the same element");
                        Debug.LogError("Element: " + tile);
                        break;
                    }
                    else
                    {
                        checkedTiles.Add(tile);
                    }
                }
            }

            // Only direct children carrying Mn_TangramTile register; tiles locked in the Inspector
            // start in the occupied list.
            foreach (Transform child in transform)
            {
                Mn_TangramTile tile = child.GetComponent<Mn_TangramTile>();
                if (tile != null)
                {
                    tiles.Add(tile);

                    if(tile.IsPermanentLocked() == true)
                    {
                        occupiedTiles.Add(tile);
                    }
                }
            }
        }

        void Update()
        {
            CheckTiles();
        }

        public void AddTileInOccupiedList(Mn_TangramTile tile)
        {
            if (!occupiedTiles.Contains(tile))
            {
                occupiedTiles.Add(tile);
            }

            // Rechecked on every call, so the event fires again on later calls while every tile is
            // still filled. Example: four tiles, one permanently locked; the event fires when the
            // third of the other three is occupied.
            bool allOccupied = true;

            foreach (Mn_TangramTile t in tiles)
            {
                // Permanently locked tiles count as filled even when no piece occupies them.
                if (t.IsPermanentLocked() == false && t.IsOccupied() == false)
                {
                    allOccupied = false;
                    break;
                }
            }

            if (allOccupied)
            {
                onAllTilesOccupied.Invoke();
            }
        }

        public void RemoveTileFromOccupiedList(Mn_TangramTile tile)
        {
            if (occupiedTiles.Contains(tile))
            {
                occupiedTiles.Remove(tile);
                // Clearing the owner keeps CheckTiles from matching this tile to the piece that
                // just left.
                tile.AssignTangramElement(null);
            }
        }

        private void CheckTiles()
        {
            // Matches are collected and removed after the loop, because removing from a List while
            // enumerating it with foreach throws InvalidOperationException.
            List<S_TilesCombination> combinationList = new List<S_TilesCombination>();
            foreach (S_TilesCombination tileCombination in tilesCombinations)
            {
                bool combinationAllTilesValid = true;
                // The element on the first tile is the reference; every other tile must point to
                // the same instance with the same identifier.
                Mn_TangramElement tangramElement = tileCombination.tiles[0].GetTangramElement();

                if (tangramElement == null || tangramElement.GetIdentifier() != tileCombination.identifier)
                {
                    combinationAllTilesValid = false;
                }
                else
                {
                    foreach (Mn_TangramTile tile in tileCombination.tiles)
                    {
                        Mn_TangramElement t = tile.GetTangramElement();

                        if( t == null || t != tangramElement || t.GetIdentifier() != tileCombination.identifier)
                        {
                            combinationAllTilesValid = false;
                            break;
                        }
                    }

                    if(combinationAllTilesValid == true)
                    {
                        foreach (Mn_TangramTile tile in tileCombination.tiles)
                        {
                            // Locked tiles block taking the piece in HandleOnMouseDown and are
                            // ignored by parts in OnTriggerStay2D.
                            tile.Lock();
                        }
                        tangramElement.onPositionedCorrectlyEvent.Invoke();
                        combinationList.Add(tileCombination);
                    }
                }
            }
            foreach(S_TilesCombination combination in combinationList)
            {
                // Removing the combination makes its event fire once rather than every frame.
                tilesCombinations.Remove(combination); 
            }
        }
    }
}
