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

        /// <summary>
        /// NextParticle counts down to the next particle emission.
        /// </summary>
        double ParticleRate { get; }

        double NextParticle { get; set; }

        List<DisplayCommand> DisplayList { get; set; }

        IList<Particle> Particles { get; }
    }
}
