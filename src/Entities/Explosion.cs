/*
 * Defines an explosion sprite drawn with the fireball texture that collides with both terrain and
 * characters. It keeps the entity that cast it, reports KillsTheMan as true and reports
 * ExplodesViolently as false.
 */
using Microsoft.Xna.Framework;
using thaums.Action;
using thaums.Content;
using thaums.Physics;

namespace thaums.Entities
{
    internal class Explosion : Sprite, IReactive
    {
        public override bool CollidesWithCharacters { get { return true; } }
        public override bool CollidesWithTerrain { get { return true; }}
        public IEntity CastBy { get; }
        public bool KillsTheMan { get { return true; } }
        public bool ExplodesViolently { get { return false; } }

        public Explosion(IEntity castBy) : base(Textures.Fireball)
        {
            CastBy = castBy;
        }
    }
}
