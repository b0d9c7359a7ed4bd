/*
 * Builds a collidable, drawable entity from a loaded texture. The constructor reads the texture's
 * pixels once to set Size and a per-pixel collision mask, which the physics and collision tests
 * read. Subclasses override the virtual flags to say what they are and what they collide with.
 * GetDisplayList centres the texture on Size.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using thaums.Content;
using thaums.Physics;
using thaums.Render;

namespace thaums.Entities
{
    /// <summary>
    /// A mobile, collidable picture; its size and collision mask come from its texture.
    /// </summary>
    internal class Sprite : Mob, ICollidable, IRenderable
    {
        public int Texture { get; }
        public Point Size { get; protected set; }
        /// <summary>
        /// One byte per pixel, row by row, so pixel (x, y) is at y times Size.X plus x; it holds
        /// the pixel's alpha, and zero marks a pixel that does not collide, as burnt platform
        /// pixels do.
        /// </summary>
        public byte[] CollisionBits { get; protected set; }
        public Color[] CollisionPixels { get; protected set; }
        public List<Collision> Collisions { get; } = new List<Collision>();

        public virtual bool IsTerrain { get { return false; } }
        public virtual bool CollidesWithTerrain { get { return false; } }
        public virtual bool IsCharacter { get { return false; } }
        public virtual bool CollidesWithCharacters { get { return false; } }

        public bool CollidedThisFrame { get; set; }
        public bool CollidedLastFrame { get; set; }

        public Vector2 PreFrameLocation { get; set; }
        public Vector2 PostFrameLocation { get; set; }
        public float PreFrameOrientation { get; set; }
        public float PostFrameOrientation { get; set; }

        /// <summary>
        /// Mirrors the drawing horizontally.
        /// </summary>
        public bool Flipped { get; set; }

        public Sprite(int texture)
        {
            Texture = texture;
            var data = Textures.Data[texture];
            Size = data.Bounds.Size;
            CollisionPixels = new Color[Size.X * Size.Y];
            data.GetData(CollisionPixels);
            // Only the alpha channel is kept, so colour has no effect on collisions.
            CollisionBits = CollisionPixels.Select(pixel => pixel.A).ToArray();
        }

        public virtual IEnumerable<DisplayCommand> GetDisplayList()
        {
            // The texture is centred on the collision box, which only differs in size for
            // projectiles.
            var offset = (Size - Textures.Data[Texture].Bounds.Size).ToVector2() / 2;
            yield return DisplayCommand.Sprite(Texture, offset, flip: Flipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
        }
    }
}
