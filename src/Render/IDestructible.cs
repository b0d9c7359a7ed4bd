/*
 * A collidable, renderable entity whose texture index is paired with a mask texture and an
 * unfringed render target, with a flag marking when the mask needs rebuilding.
 */
using thaums.Physics;
using Microsoft.Xna.Framework.Graphics;

namespace thaums.Render
{
    internal interface IDestructible : ICollidable, IRenderable
    {
        int Index { get; set; }

        int Texture { get; }

        Texture2D Mask { get; set; }

        RenderTarget2D Unfringed { get; set; }

        bool IsMaskDirty { get; set; }
    }
}
