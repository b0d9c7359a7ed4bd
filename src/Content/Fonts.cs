/*
 * Gives each font a sequential int index while the static fields initialise, and fills a shared
 * array with the loaded SpriteFonts. Draw commands can then name a font by that int.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace thaums.Content
{
	internal static class Fonts
	{
		private static int fontID;

		public static readonly int Choco12 = fontID++;
		public static readonly int Choco18 = fontID++;
		public static readonly int Choco36 = fontID++;
		public static readonly int Choco72 = fontID++;
		public static readonly int AlphaWizard128 = fontID++;

		/// <summary>
		/// Static initialisers run in textual order, so fontID is 5 here and the array has one slot
		/// per index field above it.
		/// </summary>
		public static readonly SpriteFont[] Data = new SpriteFont[fontID];

		public static void Load(ContentManager content)
		{
			Data[Choco12] = content.Load<SpriteFont>("fonts/choco-12");
			Data[Choco18] = content.Load<SpriteFont>("fonts/choco-18");
			Data[Choco36] = content.Load<SpriteFont>("fonts/choco-36");
			Data[Choco72] = content.Load<SpriteFont>("fonts/choco-72");
			Data[AlphaWizard128] = content.Load<SpriteFont>("fonts/alphawizard-128");
		}
	}
}
