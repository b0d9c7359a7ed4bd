/*
 * Draws every renderable entity each frame, interpolating between the last two fixed-step states
 * for smooth motion. Each FixedUpdate shifts the newer snapshot to the older one and records the
 * current location and orientation. SyncUpdate blends the two snapshots by the accumulated
 * fraction of a step and replays each entity's display commands through the sprite effect under
 * the world transform. It then draws the UI command list in screen space. With the debug overlay
 * on, it also keeps 600-sample rolling averages of frame and update rates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using thaums.Content;

namespace thaums.Render
{
	internal class RenderSystem : System<IRenderable>
	{
		private readonly GraphicsDevice graphics;
		private readonly SpriteBatch batch;
		private readonly IReadOnlyList<RenderTarget2D> maskBuffers;
		private readonly IReadOnlyList<DisplayCommand> uiList;

		private const int WINDOW_SIZE = 600;
		/// <summary>
		/// Ring buffers are pre-filled with 60 so the averages start at 60 instead of climbing up
		/// from zero.
		/// </summary>
		private readonly double[] frames;
		private readonly double[] updates;
		private int frame;
		private int update;
		private int updatesThisFrame;
		private double fps, ups;

		private const float pulseChange = 0.025f;
		private bool pulseNegative = true;
		/// <summary>
		/// The pulse moves between 0.5 and 1 by 0.025 each frame, about 20 frames per direction, so
		/// its speed depends on frame rate.
		/// </summary>
		private float pulseValue = 1f;

		public RenderSystem(
			GameState state, GraphicsDevice graphics,
			IReadOnlyList<RenderTarget2D> maskBuffers, IReadOnlyList<DisplayCommand> uiList)
			: base(state)
		{
			this.graphics = graphics;
			this.batch = new SpriteBatch(graphics);
			this.maskBuffers = maskBuffers;
			this.uiList = uiList;

			frames = new double[WINDOW_SIZE];
			updates = new double[WINDOW_SIZE];
			for (int i = 0; i < WINDOW_SIZE; i++)
			{
				frames[i] = 60;
				updates[i] = 60;
			}
		}

		/// <summary>
		/// Seeding both snapshots with the current state stops a new entity being drawn sliding in
		/// from the origin.
		/// </summary>
		protected override void OnAdded(IRenderable entity)
		{
			entity.PreFrameLocation = entity.Location;
			entity.PostFrameLocation = entity.Location;
			entity.PreFrameOrientation = entity.Orientation;
			entity.PostFrameOrientation = entity.Orientation;
		}

		public override void FixedUpdate()
		{
			if (State.DebugOverlay)
			{
				// Counts fixed steps since the last drawn frame, used to estimate updates per
				// second.
				updatesThisFrame++;
			}
			for (int i = 0; i < Entities.Count; i++)
			{
				Entities[i].PreFrameLocation = Entities[i].PostFrameLocation;
				Entities[i].PreFrameOrientation = Entities[i].PostFrameOrientation;
				Entities[i].PostFrameLocation = Entities[i].Location;
				Entities[i].PostFrameOrientation = Entities[i].Orientation;
			}
		}

		public override void SyncUpdate(double elapsedSeconds, float accumulatedFraction)
		{
			if (State.DebugOverlay)
			{
				// For example, an elapsed time of 0.016 s stores 62.5.
				frames[frame++] = 1 / elapsedSeconds;
				if (frame == WINDOW_SIZE) { frame = 0; }
				fps = 0;
				for (int i = 0; i < WINDOW_SIZE; i++) fps += frames[i];
				fps /= WINDOW_SIZE;
				State.Stats.FPS = fps;
				// Frame rate times steps in this frame; for example, 2 steps at 62.5 fps gives 125
				// updates per second.
				updates[update++] = 1 / elapsedSeconds * updatesThisFrame;
				if (update == WINDOW_SIZE) { update = 0; }
				ups = 0;
				for (int i = 0; i < WINDOW_SIZE; i++) ups += updates[i];
				ups /= WINDOW_SIZE;
				State.Stats.UPS = ups;
				updatesThisFrame = 0;
			}

			if (pulseNegative)
			{
				pulseValue -= pulseChange;
				if (pulseValue <= .5d) { pulseNegative = false; }
			}
			else
			{
				pulseValue += pulseChange;
				if (pulseValue >= 1d) { pulseNegative = true; }
			}
			Shaders.Sprite.Parameters["PulseValue"].SetValue(pulseValue);

			graphics.Clear(new Color(0.275f, 0.275f, 0.45f));

			// The world pass uses the sprite effect, so each command's ShaderEffect is read as a
			// tint and effect word.
			batch.Begin(transformMatrix: State.WorldTransform, effect: Shaders.Sprite);
			for (int n = 0; n < Entities.Count; n++)
			{
				float oneMinus = 1f - accumulatedFraction;
				// Blends old and new positions; for example, Pre.X 10, Post.X 20 and fraction 0.25
				// give 20*0.25 + 10*0.75 = 12.5. When both values are equal, the blend is skipped
				// and the exact value is used.
				float lerpX = Entities[n].PreFrameLocation.X != Entities[n].PostFrameLocation.X ? Entities[n].PostFrameLocation.X * accumulatedFraction + Entities[n].PreFrameLocation.X * oneMinus : Entities[n].PostFrameLocation.X;
				float lerpY = Entities[n].PreFrameLocation.Y != Entities[n].PostFrameLocation.Y ? Entities[n].PostFrameLocation.Y * accumulatedFraction + Entities[n].PreFrameLocation.Y * oneMinus : Entities[n].PostFrameLocation.Y;
				float lerpAngle = Entities[n].PreFrameOrientation != Entities[n].PostFrameOrientation ? Entities[n].PostFrameOrientation * accumulatedFraction + Entities[n].PreFrameOrientation * oneMinus : Entities[n].PostFrameOrientation;
				foreach (DisplayCommand command in Entities[n].GetDisplayList())
				{
					SubmitCommand(command, new Vector2(lerpX, lerpY), lerpAngle);
				}
			}
			batch.End();

			// The UI pass has no transform and no custom effect, so its commands are drawn in
			// screen pixels with plain colours.
			batch.Begin();
			foreach (DisplayCommand command in uiList)
			{
				SubmitCommand(command, Vector2.Zero, 0);
			}
			batch.End();
		}

		private void SubmitCommand(DisplayCommand command, Vector2 location, float orientation)
		{
			switch (command.Type)
			{
				case CommandType.DrawImage:
					// Any tag other than "content" falls through to the mask buffers, so a wrong
					// tag reads the wrong list.
					Texture2D texture = command.CommandParam2 == "content"
						? Textures.Data[command.CommandParam1]
						: maskBuffers[command.CommandParam1];
					// The origin is the texture centre, so rotation turns the sprite around its
					// middle. The integer division rounds odd sizes down.
					Vector2 textureOrigin = new Vector2(texture.Width / 2, texture.Height / 2);
					// The centre is placed half the scaled size past location plus offset, which
					// puts the unrotated top-left at location plus offset. For example, a 100-wide
					// texture at scale 2 and X 0 spans 0 to 200.
					Rectangle transformed = new Rectangle(
						(int)((location + command.Offset).X + texture.Bounds.Width * command.Scale.X / 2),
						(int)((location + command.Offset).Y + texture.Bounds.Height * command.Scale.Y / 2),
						(int)(texture.Bounds.Width * command.Scale.X),
						(int)(texture.Bounds.Height * command.Scale.Y));
					batch.Draw(
						texture: texture,
						destinationRectangle: transformed,
						sourceRectangle: null,
						origin: textureOrigin,
						rotation: orientation,
						color: command.ShaderEffect,
						effects: command.Flip,
						layerDepth: 0f);
					break;
				case CommandType.DrawText:
					SpriteFont font = Fonts.Data[command.CommandParam1];
					batch.DrawString(
						spriteFont: font,
						text: command.CommandParam2,
						position: location + command.Offset,
						color: command.ShaderEffect,
						rotation: orientation,
						origin: Vector2.Zero,
						scale: command.Scale,
						effects: command.Flip,
						layerDepth: 0f);
					break;
				case CommandType.DrawBox:
					// Stretches the white pixel over the box rectangle, so the box colour alone
					// decides what is drawn.
					batch.Draw(
						texture: Textures.Data[Textures.Pixel],
						destinationRectangle: new Rectangle(command.Offset.ToPoint(), command.Scale.ToPoint()),
						color: command.ShaderEffect);
					break;
				default: break;
			}
		}
	}
}
