/*
 * One collision record: the other collidable hit and their overlap rectangle.
 */
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    internal struct Collision
    {
        public ICollidable Target;
        public Rectangle Intersection;
    }
}
