using UnityEngine;
using System;
using System.Collections.Generic;

namespace TALLELIX.UtilitySystems.RandomicListElementsSystem
{
    /// <summary>
    /// Serializable so Unity can save the list inside a component and show it in the inspector.
    /// </summary>
    [Serializable]
    public class RandomicList<T>
    {
        [SerializeField]
        private List<RandomicListElement<T>> elements = new List<RandomicListElement<T>>();

        // Propié de solo lectura para la lista de elementos
        public List<RandomicListElement<T>> Elements => elements;

        /// <summary>
        /// Method that adds a new element and recalculates the percentages.
        /// </summary>
        public void Add(T item)
        {
            float totalPercentage = 0f;
            foreach (var element in elements)
            {
                totalPercentage += element.percentage;
            }
            // The new entry gets an equal share of 100 for the new count, e.g. with 3 existing
            // entries it gets 25.
            float newPercentage = 100f / (elements.Count + 1);  // At least one element
            // The old entries share what is left in proportion to their weights.
            foreach (var element in elements)
            {
                element.percentage = element.percentage * (100f - newPercentage) / totalPercentage;
            }
            elements.Add(new RandomicListElement<T>(item, newPercentage));
        }

        /// <summary>
        /// Method that removes an element and recalculates the percentages.
        /// </summary>
        public void Remove(T element)
        {
            // Only the first entry whose item equals the argument is removed. If none matches,
            // nothing changes.
            for (int i = 0; i < elements.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(elements[i].item, element))
                {
                    // Delegates so the removed share is handed back to the others the same way as
                    // removal by index.
                    Remove(i);  // Use the Remove(int) method
                    return;
                }
            }
        }

        /// <summary>
        /// Method that removes an element by index and recalculates the percentages.
        /// </summary>
        /// <exception cref="IndexOutOfRangeException"></exception>
        public void Remove(int index)
        {
            if (index < 0 || index >= elements.Count)
            {
                throw new IndexOutOfRangeException("Index out of range.");
            }

            // Read the share before RemoveAt, because afterwards the index points at a different
            // entry.
            float removedPercentage = elements[index].percentage;
            elements.RemoveAt(index);
            
            // Reassigning the percentage of the removed element among the remaining elements
            if (elements.Count > 0)
            {
                float totalPercentage = 0f;
                foreach (var element in elements)
                {
                    totalPercentage += element.percentage;
                }

                // The removed share is split in proportion to each remaining weight. For example,
                // with 20 and 30 left and 50 removed, they become 40 and 60.
                foreach (var element in elements)
                {
                    element.percentage = element.percentage + (removedPercentage * element.percentage / totalPercentage);
                }
            }
        }

        /// <summary>
        /// Method that updates the percentage of a given element and recalculates the other percentages.
        /// </summary>
        /// <exception cref="IndexOutOfRangeException"></exception>
        public void UpdatePercentage(int index, float newPercentage)
        {
            // Checked by hand so a bad index raises IndexOutOfRangeException rather than the
            // List's own exception.
            if (index < 0 || index >= elements.Count)
            {
                throw new IndexOutOfRangeException("Index out of range.");
            }

            float oldPercentage = elements[index].percentage;
            // A positive value means weight was taken from this entry and is spread over the other
            // entries in proportion to their weights.
            float adjustment = (oldPercentage - newPercentage);

            // The total of the other entries
            float totalPercentage = -oldPercentage;
            foreach (var element in elements)
            {
                totalPercentage += element.percentage;
            }

            // Adjust the percentages of the other elements
            if (totalPercentage > 0)
            {
                foreach (var element in elements)
                {
                    element.percentage = element.percentage + (adjustment * (element.percentage / totalPercentage));
                }
            }

            // Update the percentage of the specified element
            elements[index].percentage = newPercentage;
        }

        /// <summary>
        /// Method created for these cases where it is totally necessary to update all the percentages of the list.
        /// </summary>
        public void SyncAllPercentages()
        {
            // This counts entries, not weights, so the result is an equal split. For example, 4
            // entries each get 25.
            float elementCount = 0f;

            foreach (var element in elements)
            {
                elementCount += 1;
            }

            // Calculate the percentage for each element
            if (elementCount > 0)
            {
                float percentagePerElement = 100f / elementCount;

                foreach (var element in elements)
                {
                    element.percentage = percentagePerElement;
                }
            }
        }

        /// <summary>
        /// Method that returns the total percentage of all elements.
        /// </summary>
        public float GetTotalPercentage()
        {
            float total = 0f;
            foreach (var element in elements)
            {
                total += element.percentage;
            }
            return total;
        }
    }
}
