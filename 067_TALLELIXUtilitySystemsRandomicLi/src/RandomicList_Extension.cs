using UnityEngine;

namespace TALLELIX.UtilitySystems.RandomicListElementsSystem
{
    /// <summary>
    /// Extension methods for drawing from a RandomicList.
    /// </summary>
    public static class RandomicList_Extension
    {
        /// <summary>
        /// Extension Method that returns a random element based on the percentages.
        /// </summary>
        public static T GetRandomElement<T>(this RandomicList<T> randomicList)
        {
            // Scaling by the actual total means the weights need not add up to exactly 100.
            float totalPercentage = randomicList.GetTotalPercentage();
            // Random.value is in [0, 1] inclusive, so randomValue can equal the total.
            float randomValue = UnityEngine.Random.value * totalPercentage;
            float cumulativePercentage = 0f;

            // Iterate over the elements and select the one that fits the random value
            foreach (var element in randomicList.Elements)
            {
                cumulativePercentage += element.percentage;
                // Entries with zero weight are skipped unless randomValue is exactly on their
                // boundary.
                if (randomValue <= cumulativePercentage)
                {
                    return element.item;
                }
            }

            // Handling possible rounding errors, although ideally the calculations should prevent this from happening.
            return randomicList.Elements[randomicList.Elements.Count - 1].item;
        }
    }
}
