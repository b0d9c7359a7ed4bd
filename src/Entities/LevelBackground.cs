using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Content;
using thaums.Render;

namespace thaums.Entities
{
    /// <summary>
    /// The backdrop at the world's origin; it takes part in no collision.
    /// </summary>
    internal class LevelBackground : Entity, IRenderable
    {
        public Vector2 PreFrameLocation { get; set; }
        public Vector2 PostFrameLocation { get; set; }
        public float PreFrameOrientation { get; set; }
        public float PostFrameOrientation { get; set; }

        public IEnumerable<DisplayCommand> GetDisplayList()
        {
            yield return DisplayCommand.Sprite(Textures.Background);
        }
    }
}
