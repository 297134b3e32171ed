/*
 * Defines an editor-creatable asset whose serialized dictionary maps string keys to int values.
 */
using System.Collections.Generic;
using UnityEngine;
using TALLELIX.Data.DictionarySystem;

[CreateAssetMenu(menuName = "TALLELIX/Dictionary/ExampleDictionary", fileName = "ExampleDictionary")]
public class SO_ExampleDictionary : SO_Dictionary<string, int>
{
}
