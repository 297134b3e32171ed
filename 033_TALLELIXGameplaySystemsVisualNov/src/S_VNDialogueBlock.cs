using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.GameplaySystems.VisualNovel
{
    /// <summary>
    /// The type selects which cache JumpTo searches. An id under the wrong type is reported as not
    /// found.
    /// </summary>
    public enum E_VNBlockType { Dialogue, Choice, Condition, SetFlag, ModifyInt }
    /// <summary>
    /// Flag operators read flagKey and Int operators read variableKey and compareValue. The other
    /// key is ignored.
    /// </summary>
    public enum E_VNConditionOperator { FlagIsTrue, FlagIsFalse, IntEqual, IntNotEqual, IntGreaterThan, IntGreaterOrEqual, IntLessThan, IntLessOrEqual }

    [Serializable]
    public struct S_VNBackground
    {
        public string id;
        public Sprite sprite;
    }

    [Serializable]
    public struct S_VNChapter
    {
        public string id;
        public string title;
        /// <summary>
        /// Used only when no start chapter id resolves. The lowest value starts, and on a tie the
        /// first in the list starts.
        /// </summary>
        public int order; // ordering default

        public S_VNNodeRef startNode; // where chapter starts
        public string nextChapterId; // for chaining between chapters

        public Vector2 editorPosition;
        public bool editorFoldout;
    }

    [Serializable]
    public struct S_VNCharacter
    {
        public string id;
        public string displayName;
        public Sprite portrait;
        public Color nameColor;
    }

    [Serializable]
    public struct S_VNChoiceBlock
    {
        public string id;
        public string chapterId; // optional grouping

        public Vector2 editorPosition;

        [TextArea(1, 4)]
        public string prompt;

        public List<S_VNChoiceOption> options;
    }

    [Serializable]
    public struct S_VNChoiceOption
    {
        public string text;
        public S_VNNodeRef next;

        // Optional gating:
        public string requiredFlag; // empty = none
        /// <summary>
        /// When true, the option shows only while requiredFlag is false or unset.
        /// </summary>
        public bool invertFlag;
    }

    [Serializable]
    public struct S_VNConditionBlock
    {
        public string id;
        public string chapterId; // optional
        public Vector2 editorPosition;

        public string flagKey;
        public string variableKey;
        public int compareValue;

        public E_VNConditionOperator op;

        public S_VNNodeRef nextIfTrue;
        public S_VNNodeRef nextIfFalse;
    }

    [Serializable]
    public struct S_VNDialogueBlock
    {
        public string id;
        public string chapterId; // optional

        public Vector2 editorPosition;

        public string speakerCharacterId;  // who is speaking
        public string listenerCharacterId; // who is listening (right or left)

        // Stage layout on screen
        public string leftCharacterId;
        public string rightCharacterId;
        /// <summary>
        /// The speaker is drawn at full alpha and the other portrait at 0.6.
        /// </summary>
        public bool speakerOnLeft; // highlight which portrait is speaking

        public string backgroundId;

        [TextArea(3, 12)]
        public string dialogue;

        public S_VNNodeRef next;
    }

    [Serializable]
    public struct S_VNModifyIntBlock
    {
        public string id;
        public string chapterId; // optional
        public Vector2 editorPosition;

        public string variableKey; // which INT variable (e.g. "love_minami")
        /// <summary>
        /// Added to the current value each time the block runs. An undefined variable starts from
        /// 0.
        /// </summary>
        public int delta;          // applied once when block executes

        public S_VNNodeRef next;   // where to go after modification
    }

    [Serializable]
    public struct S_VNSetFlagBlock
    {
        public string id;
        public string chapterId; // optional
        public Vector2 editorPosition;

        public string flagKey;      // e.g. "asked_name"
        /// <summary>
        /// Written even when next is invalid.
        /// </summary>
        public bool setToValue;     // true/false value applied when block executes

        public S_VNNodeRef next;    // where to go after setting the flag
    }

    [Serializable]
    public struct S_VNVariableDef
    {
        public string id;          // e.g. "love_minami"
        public string displayName; // e.g. "Amor por Minami"
        public E_VNVariableType type;
        /// <summary>
        /// Applied on every start, and only when type is Int.
        /// </summary>
        public int defaultIntValue;
    }
    /// <summary>
    /// Bool variables are not seeded. They read as false until a SetFlag block sets them.
    /// </summary>
    public enum E_VNVariableType { Bool, Int }
}
