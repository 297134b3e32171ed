/*
 * Pairs an item with its weight, which GetRandomElement uses to pick items proportionally.
 */
using UnityEngine;
using System;

namespace TALLELIX.UtilitySystems.RandomicListElementsSystem
{
    [Serializable]
    public class RandomicListElement<T>
    {
        public T item;
        /// <summary>
        /// Range limits only the inspector slider; code can store any value.
        /// </summary>
        [Range(0f, 100f)]
        public float percentage;

        public RandomicListElement(T item, float percentage)
        {
            this.item = item;
            this.percentage = percentage;
        }
    }
}
