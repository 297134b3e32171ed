using TALLELIX.ComponentModule.GenericComponent;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.ComponentModule.ShootingSystem
{
    /// <summary>
    /// Component to manage munitions.
    /// </summary>
    public class Mn_MunitionsComponent : Mn_TALLELIXComponent
    {
        [SerializeField]
        private int currentMunitions = 10;

        [SerializeField]
        private int maxMunitions = 10;

        [SerializeField]
        private bool infiniteMunitions = false;

        #region Events

        [SerializeField]
        public UnityEvent onMunitionsEmpty;

        [SerializeField]
        public UnityEvent onMunitionsFull;

        [SerializeField]
        public UnityEvent onMunitionsAdded;

        [SerializeField]
        public UnityEvent onMunitionsRemoved;

        [SerializeField]
        public UnityEvent onMunitionsRecharged;

        #endregion

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Add munitions to the current amount.
        /// This method increases the current munitions by the specified amount, capping it at the maximum allowed munitions.
        /// If the current munitions reach the maximum, the onMunitionsFull event is invoked.
        /// In any case, the onMunitionsAdded event is invoked.
        /// </summary>
        /// <param name="munitions"> Amount of munitions to add. </param>
        public void AddMunitions(int munitions)
        {
            // No check on the sign of the amount, so a negative value lowers the count and still
            // raises onMunitionsAdded rather than onMunitionsRemoved.
            currentMunitions += munitions;

            if (debugMode)
            {
                Debug.Log("Munitions added: " + munitions);
            }

            // Capping happens before the full check, so adding 5 to 8 with a max of 10 leaves 10
            // and raises onMunitionsFull.
            if (currentMunitions > maxMunitions)
            {
                currentMunitions = maxMunitions;

                if (debugMode)
                {
                    Debug.Log("Munitions capped at: " + maxMunitions);
                }
            }

            // Equality rather than a transition test, so adding 0 while already at max raises
            // onMunitionsFull again.
            if (currentMunitions == maxMunitions)
            {
                onMunitionsFull?.Invoke();

                if (debugMode)
                {
                    Debug.Log("onMunitionsFull invoked");
                }
            }

            // Raised on every call, after onMunitionsFull, even when the cap absorbed the whole
            // amount.
            onMunitionsAdded?.Invoke();

            if (debugMode)
            {
                Debug.Log("onMunitionsAdded invoked");
            }
        }

        /// <summary>
        /// Remove the specified amount of munitions from the current munitions.
        /// This method decreases the current munitions by the specified amount, ensuring it does not go below zero.
        /// If the current munitions reach zero, the onMunitionsEmpty event is invoked.
        /// In any case, the onMunitionsRemoved event is invoked.
        /// </summary>
        /// <param name="munitions"> Amount of munitions to remove. </param>
        public void RemoveMunitions(int munitions)
        {
            // No check on the sign of the amount; a negative value raises the count with no upper
            // cap here.
            currentMunitions -= munitions;

            if (debugMode)
            {
                Debug.Log("Munitions removed: " + munitions);
            }

            // Clamping first makes removing 3 from 2 end at 0 and raise onMunitionsEmpty instead
            // of going negative.
            if (currentMunitions < 0)
            {
                currentMunitions = 0;

                if (debugMode)
                {
                    Debug.Log("Munitions capped at: 0");
                }
            }

            // Raised whenever the count sits at 0 after the call, including a removal of 0 while
            // already empty.
            if (currentMunitions == 0)
            {
                onMunitionsEmpty?.Invoke();

                if (debugMode)
                {
                    Debug.Log("onMunitionsEmpty invoked");
                }
            }

            onMunitionsRemoved?.Invoke();

            if (debugMode)
            {
                Debug.Log("onMunitionsRemoved invoked");
            }
        }

        /// <summary>
        /// Check if the current munitions are greater than zero or if the infinite munitions flag is set.
        /// </summary>
        /// <returns>True if the current munitions are greater than zero or if the infinite munitions flag is set, otherwise false.</returns>
        public bool CanShoot() => infiniteMunitions || currentMunitions > 0;

        /// <summary>
        /// Set the infinite munitions flag to true or false.
        /// </summary>
        /// <param name="infinite"> True to enable infinite munitions, false to disable. </param>
        public void SetInfiniteMunitions(bool infinite)
        {
            infiniteMunitions = infinite;

            if (debugMode)
            {
                Debug.Log("Infinite munitions set to: " + infinite);
            }
        }

        /// <summary>
        /// Set the maximum amount of munitions.
        /// </summary>
        /// <param name="max"> Maximum amount of munitions. </param>
        public void SetMaxMunitions(int max)
        {
            // The current count is left untouched, so lowering the max below it keeps the higher
            // count until the next add or recharge clamps it.
            maxMunitions = max;

            if (debugMode)
            {
                Debug.Log("Max munitions set to: " + max);
            }
        }

        /// <summary>
        /// Recharge the munitions to the maximum amount.
        /// To mimic a recharge, like a clip reload.
        /// </summary>
        public void Recharge()
        {
            // Sets the count outright, so it also lowers a count that sits above a reduced max.
            currentMunitions = maxMunitions;
            onMunitionsRecharged?.Invoke();

            if (debugMode)
            {
                Debug.Log("Munitions recharged to: " + maxMunitions);
                Debug.Log("onMunitionsRecharged invoked");
            }
        }

        /// <summary>
        /// Check if the weapon has infinite munitions.
        /// </summary>
        /// <returns> True if the weapon has infinite munitions, otherwise false. </returns>
        public bool IsInfiniteMunitions() => infiniteMunitions;

        /// <summary>
        /// Check if the weapon has enough munitions to shoot the specified number of projectiles.
        /// </summary>
        /// <param name="munitions"> Number of projectiles to shoot. </param>
        /// <returns> True if the weapon has enough munitions, otherwise false. </returns>
        public bool HasEnoughMunitions(int munitions) => infiniteMunitions || currentMunitions >= munitions;
    }
}
