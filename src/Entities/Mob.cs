/*
 * Defines an entity that can move. It adds a waypoint track with a current index and a speed,
 * velocity and rotation, the previous location and orientation, and an optional mobile it is
 * attached to.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Physics;

namespace thaums.Entities
{
    internal class Mob : Entity, IMobile
    {
        public List<Vector2> Track { get; set; }
        public int TrackPoint { get; set; }

        public float TrackSpeed { get; set; }

        public Vector2 PreviousLocation { get; set; }
        public Vector2 Velocity { get; set; }
        public float PreviousOrientation { get; set; }
        public float Rotation { get; set; }
        public IMobile AttachedTo { get; set; }
    }
}
