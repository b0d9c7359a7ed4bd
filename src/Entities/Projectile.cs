using System.Linq;
using Microsoft.Xna.Framework;
using thaums.Action;

namespace thaums.Entities
{
    /// <summary>
    /// A spell: it starts centred on its caster, hits characters other than its caster, kills
    /// them, and ends after its lifetime in seconds.
    /// </summary>
    internal class Projectile : Sprite
    {
        public override bool CollidesWithCharacters { get { return true; } }
        public IEntity CastBy { get; }
        public bool KillsTheMan { get { return true; } }
        public virtual bool ExplodesViolently { get { return false; } }

        public Projectile(IActive caster, int texture, Point size, double lifetime) : base(texture)
        {
            CastBy = caster;
            Size = size;
            CollisionBits = Enumerable.Repeat(byte.MaxValue, size.X * size.Y).ToArray();
            CollisionPixels = Enumerable.Repeat(Color.White, size.X * size.Y).ToArray();
            Location = caster.Location + (caster.Size - size).ToVector2() / 2;
            TTL = lifetime;
        }
    }
}
