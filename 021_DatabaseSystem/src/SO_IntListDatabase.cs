/*
 * Sealed creatable asset that stores int values by id in a plain list.
 */
using TALLELIX.Data.DatabaseSystem;
using UnityEngine;

[CreateAssetMenu(menuName = "TALLELIX/Database/Database Examples/ExampleList Database", fileName = "SO_IntListDatabase")]
public sealed class SO_IntListDatabase : SO_ListDatabase<int>
{
}
