using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    /// <summary>
    /// Pulls physical entities down and keeps them out of the terrain they ran into this tick:
    /// they stand on top of it, step over small bumps, are stopped by its sides and carried or
    /// pushed by it when it moves.
    /// </summary>
    internal class PhysicsSystem : System<IPhysical>
    {
        /// <summary>
        /// The highest ledge, in pixels, that a character steps up onto instead of being stopped.
        /// </summary>
        private const int STEP_HEIGHT = 8;

        private readonly List<ICollidable> terrain = new List<ICollidable>();

        public PhysicsSystem(GameState state) : base(state) {}

        public override void FixedUpdate()
        {
            var dt = (float)Game.SIM_SPF;
            for (var i = 0; i < Entities.Count; i++)
            {
                var physical = Entities[i];
                // Weight pulls harder on heavier bodies.
                var velocity = physical.Velocity + new Vector2(0, physical.Mass * dt);

                terrain.Clear();
                foreach (var collision in physical.Collisions)
                    if (collision.Target.IsTerrain)
                        terrain.Add(collision.Target);

                if (terrain.Count > 0)
                {
                    // Moving terrain carries or pushes what touches it by its own movement.
                    var carried = Vector2.Zero;
                    foreach (var target in terrain)
                        if ((target.Location - target.PreviousLocation).LengthSquared() > carried.LengthSquared())
                            carried = target.Location - target.PreviousLocation;

                    // Tries the new place, then undoes the sideways move, the upright move and
                    // both, and takes the first place that is clear or can step up to clear.
                    var location = physical.Location + carried;
                    var previous = physical.PreviousLocation + carried;
                    var places = new[] { location, new Vector2(previous.X, location.Y), new Vector2(location.X, previous.Y), previous };
                    for (var k = 0; k < places.Length; k++)
                    {
                        int rise;
                        if (!TryRise(physical, places[k], out rise))
                            continue;

                        if (k == 1 || k == 3)
                            velocity.X = 0;
                        if (k >= 2)
                            velocity.Y = 0;
                        if (rise > 0)
                        {
                            // Rests one pixel deep in the ground, so the contact is seen every
                            // tick, and stops falling.
                            places[k].Y = (float)Math.Floor(places[k].Y) - rise + 1;
                            velocity.Y = Math.Min(velocity.Y, 0);
                        }
                        location = places[k];
                        break;
                    }

                    physical.Location = location;

                    // Friction slows sideways movement while the terrain is touched.
                    var slowdown = physical.Friction * dt;
                    velocity.X = Math.Abs(velocity.X) <= slowdown ? 0 : velocity.X - Math.Sign(velocity.X) * slowdown;
                }

                physical.Velocity = velocity;
            }
        }

        /// <summary>
        /// Finds how many pixels, up to STEP_HEIGHT, the entity must rise from the given location
        /// to clear the terrain it touches.
        /// </summary>
        private bool TryRise(IPhysical physical, Vector2 location, out int rise)
        {
            for (rise = 0; rise <= STEP_HEIGHT; rise++)
                if (IsClear(physical, new Vector2(location.X, (float)Math.Floor(location.Y) - rise)))
                    return true;
            return false;
        }

        private bool IsClear(IPhysical physical, Vector2 location)
        {
            var bounds = new Rectangle(location.ToPoint(), physical.Size);
            foreach (var target in terrain)
            {
                var targetBounds = new Rectangle(target.Location.ToPoint(), target.Size);
                if (bounds.Intersects(targetBounds) &&
                    CollisionTests.CollidesPerPixel(bounds, targetBounds, target.CollisionBits).Collided)
                    return false;
            }
            return true;
        }
    }
}
