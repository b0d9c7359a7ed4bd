/*
 * Adds Mass and Friction to collidable mobile entities; Wizard gives 600 and 900.
 */
namespace thaums.Physics
{
    internal interface IPhysical : IMobile, IEntity, ICollidable
    {
        float Mass { get; }

        float Friction { get; }
    }
}
