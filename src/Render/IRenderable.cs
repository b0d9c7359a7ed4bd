/*
 * A renderable entity: location and orientation recorded before and after a frame, and display
 * commands produced on demand; Wizard yields its own commands lazily.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace thaums.Render
{
    internal interface IRenderable : IEntity
    {
        Vector2 PreFrameLocation { get; set; }

        Vector2 PostFrameLocation { get; set; }

        float PreFrameOrientation { get; set; }

        float PostFrameOrientation { get; set; }

        IEnumerable<DisplayCommand> GetDisplayList();
    }
}
