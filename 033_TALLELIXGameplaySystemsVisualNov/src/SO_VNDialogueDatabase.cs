/*
 * A database asset of dialogue block entries, built on the generic simple database and created
 * from the asset menu, which only keeps its element list from being null.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/DB/Dialogue Blocks", fileName = "SO_VNDialogueDatabase")]
    public sealed class SO_VNDialogueDatabase : SO_SimpleDatabase<S_VNDialogueBlock>
    {
        /// <summary>
        /// Both OnEnable and OnValidate repeat the guard, so the list is set on load and again
        /// after inspector edits.
        /// </summary>
        void OnEnable()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNDialogueBlock>>();
        }
        void OnValidate()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNDialogueBlock>>();
        }
    }
}
