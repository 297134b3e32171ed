/*
 * Creatable asset, listed in the editor's Create menu, that stores MyStruct values through the
 * simple database.
 */
using TALLELIX.Data.DatabaseSystem;
using TALLELIX.UtilitySystems.RandomicListElementsSystem;
using UnityEngine;

[CreateAssetMenu(menuName = "TALLELIX/Database/Database Examples/ExampleDatabase", fileName = "Example Database")]
public class SO_ExampleSimpleDatabase : SO_SimpleDatabase<MyStruct> { }
