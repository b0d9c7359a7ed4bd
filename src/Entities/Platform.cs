/*
 * Terrain whose display command carries its Index instead of a texture, so it is drawn from the
 * mask buffer at that index. IsTerrain makes the physics system treat it as ground to stand on or
 * be stopped by.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using thaums.Render;

namespace thaums.Entities
{
    /// <summary>
    /// Destructible terrain, drawn from the mask buffer that the destruction system generates.
    /// </summary>
    internal class Platform : Sprite, IDestructible
    {
        public override bool IsTerrain { get { return true; } }
        /// <summary>
        /// Selects this platform's buffer in the game's mask buffer list.
        /// </summary>
        public int Index { get; set; }
        public Texture2D Mask { get; set; }
        public RenderTarget2D Unfringed { get; set; }
        public bool IsMaskDirty { get; set; }

        public Platform(int texture, Rectangle worldBounds) : base(texture)
        {
        }

        public override IEnumerable<DisplayCommand> GetDisplayList()
        {
            yield return DisplayCommand.Terrain(Index);
        }
    }
}
