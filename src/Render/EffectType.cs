/*
 * Holds three read-only float values naming effect kinds, spaced a tenth apart from zero.
 */
using Microsoft.Xna.Framework;

namespace thaums.Render
{
    static class EffectType
    {
        public static readonly float None = 0f;
        public static readonly float OpaqueTint = 0.1f;
        public static readonly float Pulse = 0.2f;
    }
}
