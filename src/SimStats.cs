/*
 * Public counters for simulation statistics; Game's ReconcileEntities keeps EntityCount, and the
 * rest are plain fields with no logic here.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace thaums {
    public class SimStats {
        public double FPS;
        public double UPS;

        public int EntityCount;
        public int CollisionBoundingBoxCount;
        public int CollisionPerPixelCount;
        public int MobilesMoving;
        public int MobilesStationary;
        public readonly List<Rectangle> CollisionPixelBounds = new List<Rectangle>();
    }
}
