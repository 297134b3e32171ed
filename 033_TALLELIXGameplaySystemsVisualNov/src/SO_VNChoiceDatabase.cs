/*
 * A database asset of choice block entries, built on the generic simple database and created from
 * the asset menu, which only keeps its element list from being null.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/DB/Choice Blocks", fileName = "SO_VNChoiceDatabase")]
    public sealed class SO_VNChoiceDatabase : SO_SimpleDatabase<S_VNChoiceBlock>
    {
        /// <summary>
        /// Both OnEnable and OnValidate repeat the guard, so the list is set on load and again
        /// after inspector edits.
        /// </summary>
        void OnEnable()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNChoiceBlock>>();
        }
        void OnValidate()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNChoiceBlock>>();
        }
    }
}
