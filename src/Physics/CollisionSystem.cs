/*
 * Detects collisions once per fixed update across every collidable entity. CollisionSystem first
 * builds one bounding rectangle per entity and resets that entity's per-frame state. It then tests
 * every ordered pair in which the first entity collides with the second entity's kind, either
 * terrain or character. CollisionTests decides each pair: a bounding-box rejection comes first,
 * then a per-pixel check against terrain collision bits, while characters collide on their boxes
 * alone. Each hit sets the flags on both entities and is recorded once in each Collisions list;
 * with the debug overlay on, test counts and pixel intersections go to State.Stats.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    internal class CollisionSystem : System<ICollidable>
    {
        public CollisionSystem(GameState state) : base(state) {}

        /// <summary>
        /// Resetting every entity before any pair is tested matters, because each hit writes to
        /// both entities of the pair, and a later reset would erase it.
        /// </summary>
        public override void FixedUpdate()
        {
            if (State.DebugOverlay)
                State.Stats.CollisionPixelBounds.Clear();

            // Bounds are indexed like Entities and built once per frame; ToPoint truncates the
            // location to whole pixels, so a location of (3.7, 5.2) gives a box at (3, 5).
            var bounds = new Rectangle[Entities.Count];

            for (var i = 0; i < Entities.Count; i++)
            {
                bounds[i] = new Rectangle(Entities[i].Location.ToPoint(), Entities[i].Size);
                // The previous frame's result is saved before it is cleared, so the two frames can
                // be compared.
                Entities[i].CollidedLastFrame = Entities[i].CollidedThisFrame;
                Entities[i].CollidedThisFrame = false;
                // Cleared here too, because a pair test records itself on both entities' lists.
                Entities[i].Collisions.Clear();
            }

            int bbTests = 0, pTests = 0;

            // Both (i, j) and (j, i) are visited, and the filter checks only the first entity's
            // wishes, so a pair can be tested in one direction but not the other.
            for (var i = 0; i < Entities.Count; i++)
            {
                for (var j = 0; j < Entities.Count; j++)
                {
                    if (i == j) continue;
                    if (!((Entities[i].CollidesWithTerrain && Entities[j].IsTerrain) ||
                          (Entities[i].CollidesWithCharacters && Entities[j].IsCharacter))) continue;

                    var test = CollisionTests.Collides(Entities[i], Entities[j], bounds[i], bounds[j]);
                    // The else belongs to the inner if. Per-pixel misses are counted as well and
                    // add their Rectangle.Empty intersection to the list.
                    if (State.DebugOverlay)
                        if (test.Test == TestType.BoundingBox)
                            bbTests++;
                        else
                        {
                            pTests++;
                            State.Stats.CollisionPixelBounds.Add(test.Intersection);
                        }
                    if (!test.Collided) continue;

                    // Both entities are flagged on every hit, before the duplicate check, so the
                    // second direction of a pair still sets the flags.
                    Entities[i].CollidedThisFrame = true;
                    Entities[j].CollidedThisFrame = true;

                    // A pair that both entities test is recorded once, by the first test.
                    if (Entities[i].Collisions.Exists(collision => collision.Target == Entities[j])) continue;
                    Entities[i].Collisions.Add(new Collision {Target = Entities[j], Intersection = test.Intersection});
                    Entities[j].Collisions.Add(new Collision {Target = Entities[i], Intersection = test.Intersection});
                }
            }

            // When the overlay is off, the counts keep the values they had before.
            if (State.DebugOverlay)
            {
                State.Stats.CollisionBoundingBoxCount = bbTests;
                State.Stats.CollisionPerPixelCount = pTests;
            }
        }
    }

    internal static class CollisionTests
    {
        /// <summary>
        /// Only terrain targets get pixel tests, and those tests use only b's bits, so a is treated
        /// as its whole rectangle. A rotated variant is picked whenever a's Orientation is not
        /// zero.
        /// </summary>
        public static TestResult Collides(ICollidable a, ICollidable b, Rectangle ab, Rectangle bb)
        {
            if (!ab.Intersects(bb))
                return new TestResult {Collided = false, Test = TestType.BoundingBox};

            if (b.IsTerrain)
                return a.Orientation != 0
                           ? CollidesPerPixelRotated(ab, bb, b.CollisionBits, a.Orientation)
                           : CollidesPerPixel(ab, bb, b.CollisionBits);

            return new TestResult {Collided = true, Test = TestType.BoundingBox};
        }

        /// <summary>
        /// Scans the overlap column by column and returns the first nonzero byte as a 1 by 1
        /// intersection. The bits are row-major, one row per Width: for a target at (10, 20) with
        /// width 8, the pixel (12, 21) reads index 2 + 1*8 = 10. An empty overlap skips both loops
        /// and reports no collision.
        /// </summary>
        public static TestResult CollidesPerPixel(Rectangle sourceBounds, Rectangle targetBounds, byte[] targetBits)
        {
            var collisionBounds = Rectangle.Intersect(sourceBounds, targetBounds);
            for (var x = collisionBounds.Left; x < collisionBounds.Right; x++)
                for (var y = collisionBounds.Top; y < collisionBounds.Bottom; y++)
                {
                    if (targetBits[(x - targetBounds.Left) + (y - targetBounds.Top)*targetBounds.Width] != 0)
                        return new TestResult
                               {
                                   Collided = true,
                                   Test = TestType.PerPixel,
                                   Intersection = new Rectangle(x, y, 1, 1)
                               };
                }
            return new TestResult
                   {Collided = false, Test = TestType.PerPixel, Intersection = Rectangle.Empty};
        }

        public static TestResult CollidesPerPixelRotated(Rectangle sourceBounds, Rectangle targetBounds,
                                                         byte[] targetBits, float sourceOrientation)
        {
            var localBounds = new Rectangle(Point.Zero, targetBounds.Size);
            var collisionBounds = Rectangle.Intersect(sourceBounds, targetBounds);
            for (var x = collisionBounds.Left; x < collisionBounds.Right; x++)
                for (var y = collisionBounds.Top; y < collisionBounds.Bottom; y++)
                {
                    // Subtracting the target's location gives target-local coordinates: for a
                    // target at (10, 20), the pixel (12, 21) becomes (2, 1), which reads index 1*8
                    // + 2 = 10 at width 8.
                    var p = new Point(x, y) - targetBounds.Location;
                    // The Contains check keeps the index inside the target's area before the array
                    // is read.
                    if (localBounds.Contains(p) && targetBits[p.Y*targetBounds.Width + p.X] != 0)
                        return new TestResult
                               {
                                   Collided = true,
                                   Test = TestType.PerPixel,
                                   Intersection = new Rectangle(x, y, 1, 1)
                               };
                }
            return new TestResult
                   {Collided = false, Test = TestType.PerPixel, Intersection = Rectangle.Empty};
        }
    }
}
