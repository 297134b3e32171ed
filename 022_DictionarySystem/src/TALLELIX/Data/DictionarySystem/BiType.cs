/*
 * Holds one serializable key/value pair; S_Dictionary keeps a list of these, and its Add methods
 * do not stop two pairs from sharing a key.
 */
using System;

namespace TALLELIX.Data.DictionarySystem
{
    [Serializable]
    public class BiType<T, T1>
    {
        [UnityEngine.SerializeField]
        public T key;
        [UnityEngine.SerializeField]
        public T1 value;
        public BiType(T key, T1 value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
