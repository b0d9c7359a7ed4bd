/*
 * A collidable entity: its size, its per-pixel collision data as bits and colours, the collisions
 * gathered for it, and flags for which groups it belongs to and collides with. ReactionSystem
 * reads Collisions to find its hits.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    internal interface ICollidable : IMobile
    {
        Point Size { get; }

        byte[] CollisionBits { get; }

        Color[] CollisionPixels { get; }

        List<Collision> Collisions { get; }

        bool IsTerrain { get; }

        bool CollidesWithTerrain { get; }

        bool IsCharacter { get; }

        bool CollidesWithCharacters { get; }

        bool CollidedThisFrame { get; set; }

        bool CollidedLastFrame { get; set; }
    }
}
