/*
 * A plain data record for one particle: an integer texture, color, scale, position, velocity,
 * orientation, rotation, seconds of life left and a nova flag.
 */
using Microsoft.Xna.Framework;

namespace thaums.Particles
{
    internal class Particle
    {
        public int Texture;
        public Color Color;
        public Vector2 Scale;
        public Vector2 Location;
        public Vector2 Velocity;
        public float Orientation;
        public float Rotation;
        /// <summary>
        /// Lifetime left, in seconds.
        /// </summary>
        public double TTL;

        public bool IsNova;
    }
}
