/*
 * Base entity state: location, orientation, an optional time to live and a tombstone flag, with no
 * behavior.
 */
using Microsoft.Xna.Framework;

namespace thaums.Entities
{
    internal abstract class Entity : IEntity
    {
        public Vector2 Location { get; set; }
        public float Orientation { get; set; }
        public double? TTL { get; set; }

        public bool IsTombstone { get; set; }
    }
}
