/*
 * Tracks which grid tiles a piece's parts overlap and decides whether the piece may snap onto
 * them. Parts report tiles through AddTile and RemoveTile as their triggers change. TryToSnap
 * needs one free tile per part; it then moves the piece so its last part sits on that part's tile,
 * marks the tiles occupied and owned by this element, and raises onSnapEvent. ReleaseTiles frees
 * them again, and inGrid reflects the last snap attempt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UtilitySystems.CopyPasteSystem;

namespace TALLELIX.UIModule.TangramSystem
{
    public class Mn_TangramElement : MonoBehaviour
    {
        /// <summary>
        /// Compared by the grid with each combination's identifier to tell whether this piece lies
        /// in its correct place.
        /// </summary>
        [SerializeField]
        [CopyPaste]
        private string identifier;

        [SerializeField]
        public UnityEvent onSnapEvent;

        [SerializeField] 
        public UnityEvent onTakeEvent;

        [SerializeField] 
        public UnityEvent onPositionedCorrectlyEvent;

        [SerializeField]
        private Mn_MoveToAveragePosition moveToAveragePosition;
        /// <summary>
        /// True only after a successful TryToSnap; RotateOnClick will not rotate the piece while it
        /// is set.
        /// </summary>
        private bool inGrid = false;

        /// <summary>
        /// Tiles currently under the parts, with no duplicates; a tile that is already occupied
        /// when reported is not added.
        /// </summary>
        private List<Mn_TangramTile> currentSnappedTiles = new List<Mn_TangramTile>();

        public void SetIdentifier(string value)
        {
            identifier = value;
        }
        
        public string GetIdentifier()
        {
            return identifier;
        }

        public void AddInFront()
        {
            FrontUi.Instance.AddObject(gameObject);
        }

        public void RemoveFromFront()
        {
            FrontUi.Instance.RemoveObject(gameObject);
            
        }

        /// <summary>
        /// Tiles locked by the grid after a correct snap stay in the list, so a piece placed
        /// correctly can no longer be taken.
        /// </summary>
        public void HandleOnMouseDown()
        {
            bool permanentLock = false;

            foreach (Mn_TangramTile tile in currentSnappedTiles)
            {
                if(tile.IsPermanentLocked() == true)
                {
                    permanentLock = true;
                }
            }

            if(permanentLock == false)
            {
                onTakeEvent.Invoke();
            }
        }

        public void AddTile(Mn_TangramTile tile)
        {
            // Skipping occupied tiles keeps the count below the part count, so a tile held by
            // another piece blocks snapping.
            if (!currentSnappedTiles.Contains(tile) && tile.IsOccupied() == false)
            {
                currentSnappedTiles.Add(tile);
            }
        }

        public void RemoveTile(Mn_TangramTile tile)
        {
            if (currentSnappedTiles.Contains(tile))
            {
                currentSnappedTiles.Remove(tile);
            }
        }

        public void TryToSnap()
        {
            bool canSnap = true;

            int partCount = 0;

            // Only direct children carrying Mn_TangramPart are counted.
            foreach (Transform child in transform)
            {
                if(child.GetComponent<Mn_TangramPart>() != null)
                {
                    partCount++;
                }
            }

            // Example: three parts overlapping only two free tiles give 3 != 2, so there is no
            // snap. Two parts sharing one tile also count as one tile.
            if(partCount != currentSnappedTiles.Count)
            {
                Debug.Log("Cannot snap, not all tiles are occupied.");
                SetSnappedToGrid(false);
                return;
            }

            // Reached only when there are also no part children.
            if(currentSnappedTiles.Count == 0)
            {
                Debug.Log("Cannot snap, no tiles are occupied.");
                SetSnappedToGrid(false);
                return;
            }

            // AddTile filtered occupied tiles, but a tile may be taken by another piece after it
            // was added.
            foreach (Mn_TangramTile tile in currentSnappedTiles)
            {
                if (tile.IsOccupied() == true)
                {
                    canSnap = false;
                    break;
                }
            }

            GameObject childObj = null;
            Mn_TangramTile tileOccuped = null;
            // The loop keeps the last part child, so the piece is aligned on that part's current
            // tile.
            foreach (Transform child in gameObject.transform)
            {
                if(child.GetComponent<Mn_TangramPart>() != null)
                {
                    childObj = child.gameObject;
                    tileOccuped = childObj.GetComponent<Mn_TangramPart>().GetTileOccuped();
                }
            }

            if (canSnap)
            {
                // Moved first: it throws if that last part has no current tile, since tileOccuped
                // would be null, and then no tile is left occupied.
                moveToAveragePosition.MoveToPosition(childObj, tileOccuped.gameObject);
                foreach (Mn_TangramTile tile in currentSnappedTiles)
                {
                    tile.SetOccupied(true);
                    // Ownership is what Mn_TangramGrid.CheckTiles reads to match combinations.
                    tile.AssignTangramElement(this);
                }
                Debug.Log("Snapped to tiles successfully!");
                onSnapEvent.Invoke();
                SetSnappedToGrid(true);
            }
            else
            {
                Debug.Log("Cannot snap, one or more tiles are occupied.");
                SetSnappedToGrid(false);
            }
        }

        /// <summary>
        /// Empties the list, so parts must report their overlaps again through OnTriggerStay2D
        /// before the next snap can succeed.
        /// </summary>
        public void ReleaseTiles()
        {
            foreach (Mn_TangramTile tile in currentSnappedTiles)
            {
                tile.SetOccupied(false);
            }
            SetSnappedToGrid(false);
            currentSnappedTiles.Clear();
            Debug.Log("Released tiles.");
        }

        private void SetSnappedToGrid(bool value)
        {
            inGrid = value;
        }

        public bool IsSnappedToGrid()
        {
            return inGrid;
        }
    }
}
