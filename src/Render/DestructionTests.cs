/*
 * Carves pixels out of a target's collision mask wherever a moving source's mask overlaps it.
 * DamageEntity sweeps the source from its current pose back towards its previous one, and
 * DamageMask applies one pose by mapping each overlapping pixel into the source's unrotated mask
 * and clearing the matching target bits. Both masks are byte arrays in row-major order, Width
 * bytes per row.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using thaums.Physics;

namespace thaums.Render
{
    static class DestructionTests
    {
        /// <summary>
        /// Steps along the axis the source moved further on, so consecutive samples are about a
        /// pixel apart, and the orientation is interpolated with the same steps. A source that has
        /// not moved is applied once at its current orientation.
        /// </summary>
        public static void DamageEntity(ICollidable source, IDestructible target)
        {
            var source_bits = source.CollisionBits;
            var source_bounds = new Rectangle(source.Location.ToPoint(), source.Size);
            var target_bounds = new Rectangle(target.Location.ToPoint(), target.Size);

            var trace_ptr = source.Location;
            var trace_angle = source.Orientation;
            var trace_delta = trace_ptr - source.PreviousLocation;
            var trace_angle_delta = trace_angle - source.PreviousOrientation;
            // How far the source moved along each axis, whichever way it went.
            var trace_span = new Vector2(Math.Abs(trace_delta.X), Math.Abs(trace_delta.Y));

            // traces over the longest axis, in either direction
            if (trace_span.X > trace_span.Y)
            {
                // Example: moving from (10, 5) to (14, 7) gives delta (4, 2); X is longer, so t
                // runs 0 to 4, sampling x = 14, 13, 12, 11, 10 while y drops by 0.5 per step.
                for (var t = 0; t <= trace_span.X; t++)
                {
                    DamageMask(source_bits, target, new Rectangle(trace_ptr.ToPoint(), source_bounds.Size), target_bounds, trace_angle);
                    trace_ptr -= trace_delta / trace_span.X;
                    trace_angle -= trace_angle_delta / trace_span.X;
                }
            }
            else
                if (trace_delta != Vector2.Zero)
                {
                    // Also reached when the two spans tie and are non-zero; the sweep steps along
                    // Y in the same way.
                    for (var t = 0; t <= trace_span.Y; t++)
                    {
                        DamageMask(source_bits, target, new Rectangle(trace_ptr.ToPoint(), source_bounds.Size), target_bounds, trace_angle);
                        trace_ptr -= trace_delta / trace_span.Y;
                        trace_angle -= trace_angle_delta / trace_span.Y;
                    }
                }
                else
                    DamageMask(source_bits, target, source_bounds, target_bounds, source.Orientation);
        }

        /// <summary>
        /// Iterates world pixels over the axis-aligned overlap of the two bounds; when they do not
        /// overlap the intersection is empty and nothing runs.
        /// </summary>
        static void DamageMask(byte[] sourceMask, ICollidable target,
            Rectangle sourceBounds, Rectangle targetBounds, float sourceOrientation)
        {
            // Bounds in local space
            var source_bounds = new Rectangle(Point.Zero, sourceBounds.Size);
            var target_bounds = new Rectangle(Point.Zero, targetBounds.Size);

            var intersection = Rectangle.Intersect(sourceBounds, targetBounds);

            // Maps a world pixel into the source's unrotated local frame: move the source's centre
            // to the origin, undo its rotation, then shift so local (0, 0) is the top-left corner.
            var rot = Matrix.CreateTranslation(-sourceBounds.Left - (sourceBounds.Width / 2),
                -sourceBounds.Top - (sourceBounds.Height / 2), 0)
                * Matrix.CreateRotationZ(-sourceOrientation)
                * Matrix.CreateTranslation(sourceBounds.Width / 2, sourceBounds.Height / 2, 0);

            for (var x = intersection.Left; x < intersection.Right; x++)
            {
                for (var y = intersection.Top; y < intersection.Bottom; y++)
                {
                    var source_pos = new Vector2(x, y);
                    var source_pos_local = Vector2.Transform(source_pos, rot).ToPoint();

                    // The bounds check runs first so the mask index stays in range; pixels outside
                    // the source or where its mask is zero are skipped.
                    if (source_bounds.Contains(source_pos_local)
                        && sourceMask[source_pos_local.Y * sourceBounds.Width + source_pos_local.X] != 0)
                    {
                        // Target-local pixel; the target is treated as unrotated.
                        var target_pos = source_pos.ToPoint() - targetBounds.Location;

                        if (target_bounds.Contains(target_pos))
                        {
                            // Widens each hit to a 3x3 neighbourhood to close gaps from rounding,
                            // cut off at the target's edges.
                            for (var i = Math.Max(target_pos.X - 1, 0); i <= target_pos.X + 1 && i < targetBounds.Width; i++)
                            {
                                for (var j = Math.Max(target_pos.Y - 1, 0); j <= target_pos.Y + 1 && j < targetBounds.Height; j++)
                                {
                                    // Clears only the bits set in the source byte and leaves the
                                    // target's other bits as they were.
                                    target.CollisionBits[j * targetBounds.Width + i] &=
                                        (byte)~sourceMask[source_pos_local.Y * sourceBounds.Width + source_pos_local.X];
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
