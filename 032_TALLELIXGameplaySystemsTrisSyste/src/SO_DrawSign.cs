/*
 * Sign asset subtype that adds no fields to its base class.
 */
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class SO_DrawSign : SO_CharacterSign
    {
    }
}
