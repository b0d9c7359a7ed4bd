/*
 * Defines a projectile built from its caster with the circle particle texture, a 2 by 2 point and
 * the value 2; it collides with terrain and explodes violently.
 */
using Microsoft.Xna.Framework;
using thaums.Action;
using thaums.Content;
using thaums.Physics;

namespace thaums.Entities
{
    internal class Fireball : Projectile, IReactive
    {
        public override bool CollidesWithTerrain { get { return true; } }
        public override bool ExplodesViolently { get { return true; } }
        public Fireball(IActive caster) : base(caster, Textures.ParticleCircle, new Point(2, 2), 2)
        {
        }
    }
}
