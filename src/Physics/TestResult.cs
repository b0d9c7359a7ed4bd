/*
 * Outcome of one collision test: whether it hit, the test used, and the overlap.
 */
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    internal struct TestResult
    {
        public bool Collided;
        public TestType Test;
        public Rectangle Intersection;
    }
}
