/*
 * A turn-taking character: a physical, renderable collider with a team, a title, that title's
 * measured size in two fonts and an active flag.
 */
using Microsoft.Xna.Framework;

namespace thaums.Action
{
    using thaums.Physics;
    using thaums.Render;

    internal interface IActive : IPhysical, ICollidable, IRenderable
    {
        Team Team { get; }

        string Title { get; }

        Vector2 TitleSize12 { get; }

        Vector2 TitleSize18 { get; }

        bool IsActive { get; set; }
    }
}
