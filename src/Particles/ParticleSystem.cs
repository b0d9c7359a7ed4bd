using Microsoft.Xna.Framework;
using thaums.Render;

namespace thaums.Particles
{
    /// <summary>
    /// Emits, moves and ages the particles of every emitter, and rebuilds each emitter's display
    /// list once a tick.
    /// </summary>
    internal class ParticleSystem : System<IEmitter>
    {
        public ParticleSystem(GameState state) : base(state)
        {
        }

        public override void FixedUpdate()
        {
            for (var i = 0; i < Entities.Count; i++)
            {
                var emitter = Entities[i];
                // A trail stops emitting once its spell is gone, and goes once its last particle
                // has faded.
                var emitting = emitter.AttachedTo == null || !emitter.AttachedTo.IsTombstone;

                if (emitting)
                {
                    emitter.NextParticle -= Game.SIM_SPF;
                    while (emitter.NextParticle <= 0)
                    {
                        emitter.Particles.Add(Emit(emitter));
                        emitter.NextParticle += emitter.ParticleRate;
                    }
                }

                emitter.DisplayList.Clear();
                for (var j = 0; j < emitter.Particles.Count; j++)
                {
                    var particle = emitter.Particles[j];
                    particle.Location += particle.Velocity * (float)Game.SIM_SPF;
                    particle.Orientation += particle.Rotation * (float)Game.SIM_SPF;
                    particle.TTL -= Game.SIM_SPF;
                    if (particle.TTL <= 0)
                    {
                        emitter.Particles.RemoveAt(j--);
                        continue;
                    }

                    // Fades with the life left; the alpha stays above the sprite shader's
                    // effect selectors.
                    var life = (float)(particle.TTL / Lifetime(emitter.Mode));
                    particle.Color = Color.White * (0.3f + 0.7f * life);

                    var size = Content.Textures.Data[particle.Texture].Bounds.Size.ToVector2() * particle.Scale;
                    emitter.DisplayList.Add(DisplayCommand.Sprite(
                        particle.Texture, particle.Location - emitter.Location - size / 2, particle.Scale,
                        particle.IsNova ? ShaderEffect.Pulse() : new ShaderEffect(particle.Color.PackedValue)));
                }

                if (!emitting && emitter.Particles.Count == 0)
                    State.RemoveEntity(emitter);
            }
        }

        /// <summary>
        /// Longest life of a particle, in seconds.
        /// </summary>
        private static double Lifetime(EmitterMode mode)
        {
            return mode == EmitterMode.Starfield ? 4.0 : 0.4;
        }

        private Particle Emit(IEmitter emitter)
        {
            var particle = new Particle
            {
                Texture = emitter.Textures[RNG.NextInt(emitter.Textures.Length)],
                TTL = Lifetime(emitter.Mode) * (0.5 + RNG.NextDouble() / 2),
                Rotation = (RNG.NextFloat() - 0.5f) * 4
            };

            if (emitter.Mode == EmitterMode.Starfield)
            {
                // Stars appear anywhere in the world; one in ten is a pulsing nova.
                particle.Location = new Vector2(RNG.NextFloat() * State.WorldBounds.Width, RNG.NextFloat() * State.WorldBounds.Height);
                particle.Scale = Vector2.One * (0.25f + RNG.NextFloat() * 0.75f);
                particle.IsNova = RNG.NextInt(10) == 0;
            }
            else
            {
                // Trail particles start at the emitter and drift a little.
                particle.Location = emitter.Location;
                particle.Velocity = new Vector2(RNG.NextFloat() - 0.5f, RNG.NextFloat() - 0.5f) * 40;
                particle.Scale = Vector2.One * (0.5f + RNG.NextFloat() * 0.5f);
            }

            return particle;
        }
    }
}
