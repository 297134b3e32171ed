/*
 * Creatable asset that stores int values through the list-backed grid database.
 */
using TALLELIX.Data.DatabaseSystem;
using UnityEngine;

[CreateAssetMenu(menuName = "TALLELIX/Database/Database ExamplesGrid/Int Grid", fileName = "SO_IntGridDatabase")]
public class SO_IntGridDatabase : SO_GridDatabase<int> { }
