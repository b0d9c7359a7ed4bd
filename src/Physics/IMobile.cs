/*
 * Movement state for an entity: velocity and spin, previous location and orientation, an optional
 * track of points with a speed, and an attachment to another mobile.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    internal interface IMobile : IEntity
    {
        List<Vector2> Track { get; set; }

        int TrackPoint { get; set; }

        float TrackSpeed { get; set; }

        Vector2 PreviousLocation { get; set; }

        Vector2 Velocity { get; set; }

        float PreviousOrientation { get; set; }

        float Rotation { get; set; }

        IMobile AttachedTo { get; set; }
    }
}
