/*
 * A spell that reacts to collisions: it ignores its caster and may kill characters or explode.
 */
using Microsoft.Xna.Framework;

namespace thaums.Action
{
    using thaums.Physics;

    internal interface IReactive : ICollidable
    {
        IEntity CastBy { get; }

        bool KillsTheMan { get; }

        bool ExplodesViolently { get; }
    }
}
