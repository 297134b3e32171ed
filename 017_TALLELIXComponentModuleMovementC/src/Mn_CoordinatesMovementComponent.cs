/*
 * Keeps the owner inside a fixed axis-aligned box every frame, after the inherited movement step
 * has moved it. The six serialized limits are set per axis in the Inspector, and each axis is
 * clamped on its own.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.MovementComponent
{
    public class Mn_CoordinatesMovementComponent : Mn_LimitedMovementComponent
    {
        [Space(10)]
        [Header("X Coordinate")]
        [SerializeField] private float maxX = 10f;
        [SerializeField] private float minX = -10f;
        
        [Space(10)]
        [Header("Y Coordinate")]
        [SerializeField] private float maxY = 10f;
        [SerializeField] private float minY = -10f;
        
        [Space(10)]
        [Header("Z Coordinate")]
        [SerializeField] private float maxZ = 10f;
        [SerializeField] private float minZ = -10f;

        protected override void ApplyMovementLimits()
        {
            Vector3 limitedPosition = Owner.transform.position;
            
            // Each axis is clamped separately, so an owner at (12, 3, -15) with the default ±10
            // limits ends at (10, 3, -10).
            limitedPosition.x = Mathf.Clamp(limitedPosition.x, minX, maxX);
            limitedPosition.y = Mathf.Clamp(limitedPosition.y, minY, maxY);
            limitedPosition.z = Mathf.Clamp(limitedPosition.z, minZ, maxZ);
            
            Owner.transform.position = limitedPosition;
        }
    }
}
