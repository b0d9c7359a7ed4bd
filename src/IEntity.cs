/*
 * Base entity state: location, orientation, optional time to live and a tombstone flag.
 */
using Microsoft.Xna.Framework;

namespace thaums
{
    internal interface IEntity
    {
        Vector2 Location { get; set; }

        float Orientation { get; set; }

        double? TTL { get; set; }

        bool IsTombstone { get; set; }
    }
}
