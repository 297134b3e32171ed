/*
 * Creatable asset that stores MyStruct values in the randomic database, whose RandomicList
 * supplies random draws.
 */
using TALLELIX.UtilitySystems.RandomicListElementsSystem;
using UnityEngine;

namespace TALLELIX.Data.DatabaseSystem
{
    [CreateAssetMenu(fileName = "New Example Randomic Database", menuName = "TALLELIX/Database/Database Examples/Example Randomic Database")]
    public class SO_ExampleRandomicDatabase : SO_RandomicDatabase<MyStruct> { }
}
