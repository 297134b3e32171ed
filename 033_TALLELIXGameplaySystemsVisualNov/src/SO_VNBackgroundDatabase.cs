/*
 * A database asset of background entries, built on the generic simple database and created from
 * the asset menu, which only adds a guard that keeps the element list from being null.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/DB/Backgrounds", fileName = "SO_VNBackgroundDatabase")]
    public sealed class SO_VNBackgroundDatabase : SO_SimpleDatabase<S_VNBackground>
    {
        /// <summary>
        /// Unity calls OnEnable on load and OnValidate on inspector edits, so elements is replaced
        /// with an empty list in either case.
        /// </summary>
        void OnEnable()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNBackground>>();
        }
        void OnValidate()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNBackground>>();
        }
    }
}
