/*
 * Holds, as Inspector-set fields, an element id and references to a simple and a randomic database
 * asset.
 */
using TALLELIX.Data.DatabaseSystem;
using TALLELIX.UtilitySystems.CopyPasteSystem;
using UnityEngine;

public class ExampleDatabaseUser : MonoBehaviour
{
    [CopyPaste] [SerializeField] string idDatatabaseElement;
    [SerializeField] SO_ExampleSimpleDatabase simpleDatabase;
    [SerializeField] SO_ExampleRandomicDatabase randomicDatabase;
}
