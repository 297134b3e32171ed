/*
 * Abstract asset holding one S_Dictionary; subclasses such as SO_ExampleDictionary fix its key and
 * value types.
 */
using UnityEngine;

namespace TALLELIX.Data.DictionarySystem
{
    public abstract class SO_Dictionary<T, T1> : ScriptableObject
    {
        [SerializeField]
        public S_Dictionary<T, T1> sDictionary; 
    }
}
