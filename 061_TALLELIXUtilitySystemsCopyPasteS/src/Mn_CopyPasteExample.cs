/*
 * MonoBehaviour whose public string, int, float and list fields all carry the CopyPaste marker,
 * giving sample serialized fields of several types; exampleString also carries
 * ReadOnlyInInspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UtilitySystems.CopyPasteSystem
{
    public class Mn_CopyPasteExample : MonoBehaviour
    {
        [CopyPaste] [ReadOnlyInInspector] public string exampleString;
        [CopyPaste] public string anotherExampleString;

        [CopyPaste] public int exampleInt;
        [CopyPaste] public float exampleFloat;

        [CopyPaste] public List<string> stringList;
        [CopyPaste] public List<int> intList;
        [CopyPaste] public List<float> floatList;
    }
}
