/*
 * Keeps the terrain masking, fringing and sprite effects in static fields. They stay null until
 * Load is called with a content manager.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace thaums.Content
{
	internal static class Shaders
	{
		/// <summary>
		/// Used once per destructible entity to turn its texture into the first unscaled mask.
		/// </summary>
		public static Effect PlatformGenmask;
		public static Effect PlatformMask;
		public static Effect PlatformFringe;
		public static Effect Sprite;

		public static void Load(ContentManager content)
		{
			PlatformGenmask = content.Load<Effect>("shaders/platform-mask-generate");
			PlatformMask = content.Load<Effect>("shaders/platform-mask");
			PlatformFringe = content.Load<Effect>("shaders/platform-fringe");
			Sprite = content.Load<Effect>("shaders/sprite");
		}
	}
}
