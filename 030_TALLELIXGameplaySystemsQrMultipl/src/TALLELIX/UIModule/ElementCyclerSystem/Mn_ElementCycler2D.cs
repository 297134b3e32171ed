using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.ElementCyclerSystem
{
    /// <summary>
    /// Cycler that shows its elements as sprites on an Image, one sprite per identifier.
    /// </summary>
    public class Mn_ElementCycler2D : Mn_ElementCyclerBase
    {
        [SerializeField] private Image targetImage;

        /// <summary>
        /// The sprite of each identifier, at the same index.
        /// </summary>
        [SerializeField] private List<Sprite> sprites = new List<Sprite>();

        protected override void ShowElement(int index)
        {
            targetImage.sprite = sprites[index];
        }
    }
}
