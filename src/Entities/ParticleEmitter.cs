/*
 * Stores one emitter's settings and live particles for the particle system. Each tick that system
 * emits particles picked at random from Textures, spaced by ParticleRate. It then moves and ages
 * Particles and refills DisplayList, which GetDisplayList hands out.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Particles;
using thaums.Render;

namespace thaums.Entities
{
    /// <summary>
    /// Holds the particles that the particle system emits, moves and turns into its display list.
    /// </summary>
    internal class ParticleEmitter : Mob, IEmitter
    {
        public EmitterMode Mode { get; }
        public int[] Textures { get; }
        /// <summary>
        /// Seconds between particles: each tick the particle system subtracts the tick length from
        /// NextParticle, then adds a particle and this rate while NextParticle is at or below zero,
        /// so 0.1 gives one particle per 0.1 s of simulated time.
        /// </summary>
        public double ParticleRate { get; }
        public double NextParticle { get; set; }
        public List<DisplayCommand> DisplayList { get; set; } = new List<DisplayCommand>();
        public IList<Particle> Particles { get; } = new List<Particle>();

        public Vector2 PreFrameLocation { get; set; }
        public Vector2 PostFrameLocation { get; set; }
        public float PreFrameOrientation { get; set; }
        public float PostFrameOrientation { get; set; }

        public ParticleEmitter(EmitterMode mode, int[] textures, double particleRate)
        {
            Mode = mode;
            Textures = textures;
            ParticleRate = particleRate;
        }

        /// <summary>
        /// Returns the list itself, which the particle system clears and refills in place each
        /// tick.
        /// </summary>
        public IEnumerable<DisplayCommand> GetDisplayList()
        {
            return DisplayList;
        }
    }
}
