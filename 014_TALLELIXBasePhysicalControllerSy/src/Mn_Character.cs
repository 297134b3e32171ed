using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    /// <summary>
    /// Represents a character controller for a game character.
    /// </summary>
    public class Mn_Character : MonoBehaviour
    {
        [SerializeField] private Mn_CharacterMovementComponent characterMovementComponent;
        [SerializeField] private Mn_JumpComponent jumpComponent;
    }
}
