/*
 * Reports which grid tile one part of a piece overlaps. While a 2D trigger overlap with an
 * unlocked tile lasts, it records that tile and adds it to the parent element, and on exit it
 * removes it. The element's TryToSnap aligns the piece on the tile returned by GetTileOccuped.
 */
using UnityEngine;

namespace TALLELIX.UIModule.TangramSystem
{
    public class Mn_TangramPart : MonoBehaviour
    {
        private Mn_TangramElement tangramElement;
        private Mn_TangramTile currentTile;

        void Start()
        {
            // Needs a Mn_TangramElement on this object or an ancestor; it is found once in Start.
            tangramElement = GetComponentInParent<Mn_TangramElement>();
        }

        void OnTriggerStay2D(Collider2D collision)
        {
            Mn_TangramTile tile = collision.GetComponent<Mn_TangramTile>();

            if (tile != null && tile.IsPermanentLocked() == false)
            {
                currentTile = tile;
                tangramElement.AddTile(tile);
            }
        }

        void OnTriggerExit2D(Collider2D collision)
        {
            Mn_TangramTile tile = collision.GetComponent<Mn_TangramTile>();
            if (tile != null)
            {
                // Only leaving the current tile clears it; the part may still overlap another.
                if (currentTile == tile) currentTile = null;
                tangramElement.RemoveTile(tile);
            }
        }

        public Mn_TangramTile GetTileOccuped()
        {
            return currentTile;
        }
    }
}
