using UnityEngine.Events;
using UnityEngine;

namespace TALLELIX.ComponentModule.ShootingSystem
{
    /// <summary>
    /// Static class to hold shooting related events.
    /// </summary>
    public static class ShootingEvents
    {
        /// <summary>
        /// Shared by every projectile; listeners stay registered across scenes until removed.
        /// </summary>
        public static UnityEvent<Mn_BaseProjectile, Collision> projectileCollision = new UnityEvent<Mn_BaseProjectile, Collision>();
    }
}
