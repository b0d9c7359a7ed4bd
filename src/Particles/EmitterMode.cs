/*
 * Emitter behaviours; the spells in ActionSystem use Trail, and Starfield is the other mode.
 */
namespace thaums.Particles
{
    internal enum EmitterMode
    {
        Trail,
        Starfield
    }
}
