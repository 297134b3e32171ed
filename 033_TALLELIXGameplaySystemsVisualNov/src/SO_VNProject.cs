/*
 * A project asset that groups one reference to each of the eight visual novel databases, along
 * with a debug logging switch and a list of variable definitions, so they can be assigned together
 * in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/Project", fileName = "SO_VNProject")]
    public sealed class SO_VNProject : ScriptableObject
    {
        [Header("Databases")]
        public SO_VNChapterDatabase chapters;
        public SO_VNCharacterDatabase characters;
        public SO_VNBackgroundDatabase backgrounds;
        public SO_VNDialogueDatabase dialogues;
        public SO_VNChoiceDatabase choices;
        public SO_VNConditionDatabase conditions;
        public SO_VNSetFlagDatabase setFlags;
        public SO_VNModifyIntDatabase modifyInts;

        [Header("Debug")]
        public bool verboseLogs;


        [Header("Variables (booleans and integers)")]
        public List<S_VNVariableDef> variables = new List<S_VNVariableDef>();
    }
}
