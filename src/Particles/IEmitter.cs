/*
 * A movable, renderable particle emitter: its mode, texture indices, ParticleRate and NextParticle
 * values, the particles it holds and a reusable display list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Physics;
using thaums.Render;

namespace thaums.Particles
{
    internal interface IEmitter : IMobile, IRenderable
    {
        EmitterMode Mode { get; }

        int[] Textures { get; }

        double ParticleRate { get; }

        double NextParticle { get; set; }

        List<DisplayCommand> DisplayList { get; set; }

        IList<Particle> Particles { get; }
    }
}
