/*
 * Each frame runs the base update, then the subclass limit step, which still runs while paused.
 */
namespace TALLELIX.ComponentModule.MovementComponent
{
    public abstract class Mn_LimitedMovementComponent : Mn_MovementComponent
    {
        protected abstract void ApplyMovementLimits();

        protected override void Update()
        {
            base.Update();
            ApplyMovementLimits();
        }
    }
}
