/*
 * Holds one board cell's state: whether a piece occupies it, which element owns it, and whether it
 * is permanently locked. SetOccupied forwards each change to the Mn_TangramGrid above it, keeping
 * the grid's occupied list and completion event current.
 */
using UnityEngine;

namespace TALLELIX.UIModule.TangramSystem
{
    public class Mn_TangramTile : MonoBehaviour
    {
        [SerializeField]
        private Mn_TangramElement ownTangramElement;

        [SerializeField]
        bool permanentLocked = false;

        private bool occupied = false;

        public void SetOccupied(bool value)
        {
            occupied = value;
            Debug.Log("Tile " + this.gameObject.name + " is occupied: " + occupied);

            if (occupied) 
            {
                // Needs a Mn_TangramGrid on this object or a parent.
                GetComponentInParent<Mn_TangramGrid>().AddTileInOccupiedList(this);
            }
            else
            {
                GetComponentInParent<Mn_TangramGrid>().RemoveTileFromOccupiedList(this);
            }
        }

        public bool IsOccupied()
        {
            return occupied;
        }

        public bool IsPermanentLocked()
        {
            return permanentLocked;
        }

        public void AssignTangramElement( Mn_TangramElement element)
        {
            ownTangramElement = element;
        }

        public Mn_TangramElement GetTangramElement()
        {
            return ownTangramElement;
        }

        /// <summary>
        /// One way only: no member of this class clears the flag. Once the grid locks a completed
        /// combination, its piece can no longer be taken.
        /// </summary>
        public void Lock()
        {
            permanentLocked = true;
        }
    }
}
