/*
 * Numbers every texture in declaration order and loads each one into the array slot with that
 * number. DisplayCommand.Sprite and RenderSystem look textures up by those numbers. Load needs a
 * live GraphicsDevice because one entry is built in code instead of read from content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace thaums.Content
{
	internal static class Textures
	{
		/// <summary>
		/// Each index field below takes the current value and increments it, so indices run from 0
		/// in declaration order.
		/// </summary>
		private static int texID = 0;

		public static readonly int Pixel = texID++;
		public static readonly int Wiz1 = texID++;
		public static readonly int Wiz2 = texID++;
		public static readonly int ParticleCircle = texID++;
		public static readonly int ParticleDiamond = texID++;
		public static readonly int ParticleStar = texID++;
		public static readonly int Background = texID++;
		public static readonly int ForegroundBottom = texID++;
		public static readonly int ForegroundPlatform1 = texID++;
		public static readonly int ForegroundPlatform2 = texID++;
		public static readonly int ForegroundPlatform3 = texID++;
		public static readonly int ForegroundPlatform4 = texID++;
		public static readonly int ForegroundPlatform5 = texID++;
		public static readonly int ForegroundPlatform6 = texID++;
		public static readonly int Fireball = texID++;

		/// <summary>
		/// Static initialisers run top to bottom, so texID has reached 15 when this array is
		/// created, one slot per index field.
		/// </summary>
		public static readonly Texture2D[] Data = new Texture2D[texID];

		public static void Load(ContentManager content, GraphicsDevice gpu)
		{
			// A 1x1 white texture built on the device; RenderSystem stretches and tints it to draw
			// boxes.
			Data[Pixel] = new Texture2D(gpu, 1, 1);
			Data[Pixel].SetData(new[] { Color.White });
			// Load order differs from index order, which is harmless because every assignment goes
			// through its named index.
			Data[ParticleCircle] = content.Load<Texture2D>("textures/circle");
			Data[ParticleDiamond] = content.Load<Texture2D>("textures/diamond");
			Data[ParticleStar] = content.Load<Texture2D>("textures/star");
			Data[Wiz1] = content.Load<Texture2D>("textures/wiz-realistic-1");
			Data[Wiz2] = content.Load<Texture2D>("textures/wiz-realistic-2");
			Data[Background] = content.Load<Texture2D>("textures/battlefield-background");
			Data[ForegroundBottom] = content.Load<Texture2D>("textures/battlefield-foreground-bottom");
			Data[ForegroundPlatform1] = content.Load<Texture2D>("textures/battlefield-platform-1@281x535");
			Data[ForegroundPlatform2] = content.Load<Texture2D>("textures/battlefield-platform-2@556x386");
			Data[ForegroundPlatform3] = content.Load<Texture2D>("textures/battlefield-platform-3@1366x531");
			Data[ForegroundPlatform4] = content.Load<Texture2D>("textures/battlefield-platform-4@1107x385");
			Data[ForegroundPlatform5] = content.Load<Texture2D>("textures/battlefield-platform-5@829x232");
			Data[ForegroundPlatform6] = content.Load<Texture2D>("textures/battlefield-platform-6@832x535");
			Data[Fireball] = content.Load<Texture2D>("textures/fireball-effect");
		}
	}
}
