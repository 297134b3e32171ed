using System;
using System.Collections.Generic;

namespace TALLELIX.Data.DictionarySystem
{
    /// <summary>
    /// Every operation is a linear scan over the pair list, and duplicate keys are allowed, so
    /// results depend on list order.
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// Duplicate keys in the list make Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<T, T1> ToDictionary<T, T1>(this S_Dictionary<T, T1> sDictionary)
        {
            sDictionary.Initialize();
            Dictionary<T, T1> dictionary = new Dictionary<T, T1>();
            foreach (BiType<T, T1> item in sDictionary.list)
            {
                dictionary.Add(item.key, item.value);
            }
            return dictionary;
        }
        /// <summary>
        /// Pair order follows the source dictionary's enumeration order.
        /// </summary>
        public static S_Dictionary<T, T1> ToS_Dictionary<T, T1>(this Dictionary<T, T1> dictionary)
        {
            S_Dictionary<T, T1> sDictionary = new S_Dictionary<T, T1>();
            sDictionary.Initialize();
            foreach (KeyValuePair<T, T1> item in dictionary)
            {
                sDictionary.list.Add(new BiType<T, T1>(item.Key, item.Value));
            }
            return sDictionary;
        }


        /// <summary>
        /// Extracts keys from S_Dictionary to a List<T> 
        /// </summary>
        /// <typeparam name="T">Key type</typeparam> 
        /// <typeparam name="T1">Value type</typeparam>
        /// <returns>A list containing the keys</returns>
        public static List<T> Keys<T, T1>(this S_Dictionary<T, T1> sDictionary)
        {
            sDictionary.Initialize();

            List<T> keys = new List<T>();

            foreach (var item in sDictionary.list)
            {
                keys.Add(item.key);
            }

            return keys;
        }

        /// <summary>
        /// Extracts values from S_Dictionary to a List<T>
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <returns>A list containing the values</returns>
        public static List<T1> Values<T, T1>(this S_Dictionary<T, T1> sDictionary)
        {
            sDictionary.Initialize();

            List<T1> values = new List<T1>();

            foreach (var item in sDictionary.list)
            {
                values.Add(item.value);
            }

            return values;
        }

        /// <summary>
        /// Adds a key-value pair to the S_Dictionary
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public static void Add<T, T1>(this S_Dictionary<T, T1> sDictionary, T key, T1 value)
        {
            sDictionary.Initialize();
            sDictionary.list.Add(new BiType<T, T1>(key, value));
        }

        /// <summary>
        /// Adds a BiType to the S_Dictionary
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="element">BiType element</param>
        public static void Add<T, T1>(this S_Dictionary<T, T1> sDictionary, BiType<T, T1> element)
        {
            sDictionary.Initialize();
            sDictionary.list.Add(element);
        }

        /// <summary>
        /// Retrieves the value associated with the specified key from the s_dictionary.
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="key">Key used to search a value</param>
        /// <returns>Returns the values or the default value of the type if the key is not found</returns>
        public static T1 GetValue<T, T1>(this S_Dictionary<T, T1> sDictionary, T key)
        {
            sDictionary.Initialize();
            T1 value = default;
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T>.Default.Equals(item.key, key))
                {
                    value = item.value;
                }
            }
            return value;
        }

        /// <summary>
        /// Retrieves the key associated with the specified value from the s_dictionary
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <returns>Returns the key or the default value if not found</returns>
        public static T GetKey<T, T1>(this S_Dictionary<T, T1> sDictionary, T1 value)
        {
            sDictionary.Initialize();
            T key = default;
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T1>.Default.Equals(item.value, value))
                {
                    key = item.key;
                }
            }
            return key;
        }


        /// <summary>
        /// Removes an element with the specified key from the s_dictionary
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="key">Key to remove</param>
        public static void RemoveKey<T, T1>(this S_Dictionary<T, T1> sDictionary, T key)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T>.Default.Equals(item.key, key))
                {
                    // The return right after Remove is required, because continuing a foreach over
                    // a List after changing it throws InvalidOperationException.
                    sDictionary.list.Remove(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes an element with the specified value from the s_dictionary
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="value">Value to remove</param>
        public static void RemoveValue<T, T1>(this S_Dictionary<T, T1> sDictionary, T1 value)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T1>.Default.Equals(item.value, value))
                {
                    sDictionary.list.Remove(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the specified element from the s_dictionary
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="element">Element to remove</param>
        public static void RemoveElement<T, T1>(this S_Dictionary<T, T1> sDictionary, BiType<T, T1> element)
        {
            sDictionary.Initialize();
            sDictionary.list.Remove(element);
        }
        /// <summary>
        /// Removes an element with the specified key and value from the s_dictionary
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="key">Key to remove</param>
        /// <param name="value">Value to remove</param>
        public static void RemoveElement<T, T1>(this S_Dictionary<T, T1> sDictionary, T key, T1 value)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T>.Default.Equals(item.key, key) && EqualityComparer<T1>.Default.Equals(item.value, value))
                {
                    // Returning at once keeps the enumerator from seeing the changed list.
                    sDictionary.list.Remove(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Checks if the s_dictionary key exists 
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="key">The key to check</param>
        /// <returns>True if exists , false if not exists</returns>
        public static bool HasKey<T, T1>(this S_Dictionary<T, T1> sDictionary, T key)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T>.Default.Equals(item.key, key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the s_dictionary value exists 
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="value">The value to check</param>
        /// <returns>True if exists , false if not exists</returns>
        public static bool HasValue<T, T1>(this S_Dictionary<T, T1> sDictionary, T1 value)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T1>.Default.Equals(item.value, value))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Checks if the s_dictionary key and value exists 
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="element">The element to check</param>
        /// <returns>True if exists , false if not exists</returns>
        public static bool HasElement<T, T1>(this S_Dictionary<T, T1> sDictionary, BiType<T, T1> element)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T>.Default.Equals(item.key, element.key) && EqualityComparer<T1>.Default.Equals(item.value, element.value))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Checks if the s_dictionary key and value exists 
        /// </summary>
        /// <typeparam name="T">Key type</typeparam>
        /// <typeparam name="T1">Value type</typeparam>
        /// <param name="key">The key to check</param>
        /// <param name="value">The value to check</param>
        /// <returns>True if exists , false if not exists</returns>
        public static bool HasElement<T, T1>(this S_Dictionary<T, T1> sDictionary, T key, T1 value)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T>.Default.Equals(item.key, key) && EqualityComparer<T1>.Default.Equals(item.value, value))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sets every stored key to its default value; the pairs and their values stay.
        /// </summary>
        public static void ClearKeys<T, T1>(this S_Dictionary<T, T1> sDictionary)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list) item.key = default;
        }
        /// <summary>
        /// Sets every stored value to its default value; the pairs and their keys stay.
        /// </summary>
        public static void ClearValues<T, T1>(this S_Dictionary<T, T1> sDictionary)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list) item.value = default;
        }
        public static void Clear<T, T1>(this S_Dictionary<T, T1> sDictionary)
        {
            sDictionary.Initialize();
            sDictionary.list.Clear();
        }
        /// <summary>
        /// Same result as HasKey.
        /// </summary>
        public static bool ContainsKey<T, T1>(this S_Dictionary<T, T1> sDictionary, T key)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T>.Default.Equals(item.key, key))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same result as HasValue.
        /// </summary>
        public static bool ContainsValue<T, T1>(this S_Dictionary<T, T1> sDictionary, T1 value)
        {
            sDictionary.Initialize();
            foreach (var item in sDictionary.list)
            {
                if (EqualityComparer<T1>.Default.Equals(item.value, value))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
