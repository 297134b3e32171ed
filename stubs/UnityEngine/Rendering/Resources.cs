// Stand-in of the Unity engine API: Resources (built-in assets by name, and the loaded objects of a type).
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Stand-in: a new asset of that type carrying the name asked for.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            return asset;
        }

        /// <summary>Every object of the type, inactive ones included.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindAll(type, true).ToArray();
    }
}
