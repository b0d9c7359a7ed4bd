/*
 * Loads four sound effects through the content manager and keeps one playable instance of each in
 * static fields that are shared program-wide.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace thaums.Content
{
    internal static class Sounds
    {
        public static SoundEffectInstance Fireball;
        public static SoundEffectInstance Boom;
        public static SoundEffectInstance LightningBolt;
        public static SoundEffectInstance OhNo;

        /// <summary>
        /// Must run before any field is read, because each field stays null until then; a second
        /// call replaces all four instances.
        /// </summary>
        public static void Load(ContentManager content)
        {
            Boom = content.Load<SoundEffect>("sounds/boom").CreateInstance();
            Fireball = content.Load<SoundEffect>("sounds/fireball").CreateInstance();
            LightningBolt = content.Load<SoundEffect>("sounds/lightning-bolt").CreateInstance();
            OhNo = content.Load<SoundEffect>("sounds/ohno").CreateInstance();
        }
    }
}
