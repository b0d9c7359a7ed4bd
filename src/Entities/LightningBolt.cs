using Microsoft.Xna.Framework;
using thaums.Action;
using thaums.Content;

namespace thaums.Entities
{
    /// <summary>
    /// Passes through terrain and never explodes; it kills the characters it touches.
    /// </summary>
    internal class LightningBolt : Projectile, IReactive
    {
        public LightningBolt(IActive caster) : base(caster, Textures.ParticleDiamond, new Point(4, 4), 2)
        {
        }
    }
}
