/*
 * Fills one bubble section by setting its text and tinting every listed background image with the
 * given colour, so a pooled section can be reused by calling Init again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.MessageSystem
{
    public class Mn_CloudSection : MonoBehaviour
    {

        [SerializeField]
        private TextMeshProUGUI textMeshRef;

        [SerializeField]
        private List<Image> backgroundImages;

        public void Init(string text, Color color)
        {
            textMeshRef.text = text;
            foreach (Image image in backgroundImages)
            {
                image.color = color;
            }
        }

    }
}
