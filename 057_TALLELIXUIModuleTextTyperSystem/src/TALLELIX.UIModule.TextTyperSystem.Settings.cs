/*
 * Groups the typing timing values into one struct: per-character delay, start delay and fade
 * duration, as floats with no range checks.
 */
using System;
using UnityEngine;

namespace TALLELIX.UIModule.TextTyperSystem
{
    /// <summary>
    /// Serializable lets Unity save and show this struct inside inspector fields.
    /// </summary>
    [Serializable]
    public struct S_WritingSettings
    {
        [Tooltip("The delay of character to be displayer after another character")]
        public float timePerCharacter;
        [Tooltip("The delay before the text typer start typing")]
        public float startDelay;

        [Tooltip("The duration of the fade out performed by the character")]
        public float fadeDuration;
    }
}
