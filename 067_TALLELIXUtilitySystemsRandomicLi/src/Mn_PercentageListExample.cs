/*
 * Unity component holding three serialized weighted lists of a struct, GameObjects and strings,
 * each marked with RandomicListAttribute for custom inspector drawing.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.RandomicListElementsSystem
{
    public class Mn_PercentageListExample : MonoBehaviour
    {
        [RandomicList] public RandomicList<MyStruct> mystructs;
        [RandomicList] public RandomicList<GameObject> gameObjects;
        [RandomicList] public RandomicList<string> strings;
    }

    /// <summary>
    /// Serializable so Unity can store MyStruct values inside list elements.
    /// </summary>
    [System.Serializable]
    public struct MyStruct
    {
        public string name;
        public int age;
    }
}
