/*
 * Keeps the look of each destructible terrain piece in step with its byte-per-texel collision
 * data. Fixed steps pass each collision with a non-character, terrain-colliding body to
 * DestructionTests.DamageEntity and mark the entity dirty. The per-frame sync step then builds the
 * entity's GPU textures the first time it sees the entity, or redraws them when dirty. Each
 * entity's fringed result is appended to the shared maskBuffers list, and the entity's Index
 * records its slot so that Terrain display commands can find it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using thaums.Content;
using thaums.Physics;

namespace thaums.Render
{
	internal class DestructionSystem : System<IDestructible>
	{
		private readonly GraphicsDevice graphics;
		private readonly SpriteBatch batch;
		/// <summary>
		/// Only appended to here, so an entity's Index stays valid for as long as the list is not
		/// cleared or reordered elsewhere.
		/// </summary>
		private readonly IList<RenderTarget2D> maskBuffers;

		public DestructionSystem(
			GameState state, GraphicsDevice graphics, IList<RenderTarget2D> maskBuffers)
			: base(state)
		{
			this.graphics = graphics;
			this.batch = new SpriteBatch(graphics);
			this.maskBuffers = maskBuffers;
		}

		public override void FixedUpdate()
		{
			for (int i = 0; i < Entities.Count; i++)
			{
				IDestructible entity = Entities[i];

				// Damage is applied per collision, so one body touching several times in a step
				// damages several times, but the dirty flag only needs to be set once.
				foreach (Collision collision in entity.Collisions)
				{
					if (collision.Target.CollidesWithTerrain && !collision.Target.IsCharacter)
					{
						DestructionTests.DamageEntity(collision.Target, entity);
						entity.IsMaskDirty = true;
					}
				}
			}
		}

		public override void SyncUpdate(double elapsedSeconds, float accumulatedFraction)
		{
			for (int i = 0; i < Entities.Count; i++)
			{
				UpdateMask(Entities[i]);
			}
		}

		/// <summary>
		/// A null Mask marks an entity that has not been set up yet. Later frames take the cheaper
		/// dirty path, which reuses the textures built here.
		/// </summary>
		private void UpdateMask(IDestructible entity)
		{
			if (entity.Mask == null) // make everything
			{
				Texture2D texture = Textures.Data[entity.Texture];
				using (RenderTarget2D unscaled = new RenderTarget2D(graphics, texture.Width, texture.Height))
				{
					CreateUnscaledMask(unscaled, texture);
					entity.Unfringed = new RenderTarget2D(batch.GraphicsDevice, texture.Bounds.Width, texture.Bounds.Height);
					UpdateUnfringed(texture, entity.Unfringed, unscaled);
				}
				// Index is the slot about to be filled. For example, with 2 buffers already
				// present, this entity gets 2 and its buffer is added at position 2.
				entity.Index = maskBuffers.Count;
				maskBuffers.Add(new RenderTarget2D(batch.GraphicsDevice, texture.Width, texture.Height));
				CreateFringed(entity.Unfringed, maskBuffers[entity.Index]);
				// The CPU collision data comes from the unfringed render, so the fringe colour
				// never counts as solid. Only each texel's alpha is kept as its collision byte.
				entity.Unfringed.GetData(entity.CollisionPixels);
				for (int i = 0; i < entity.CollisionPixels.Length; i++)
				{
					entity.CollisionBits[i] = entity.CollisionPixels[i].A;
				}
				// Alpha8 matches the one-byte-per-texel CollisionBits, so later SetData calls can
				// upload it directly.
				entity.Mask = new Texture2D(graphics, texture.Width, texture.Height, false, SurfaceFormat.Alpha8);
				entity.Mask.SetData(entity.CollisionBits);
				// Restores the back buffer as the render target so the next drawing goes to the
				// screen.
				batch.GraphicsDevice.SetRenderTarget(null);
			}
			else if (entity.IsMaskDirty) // only update unfringed and fringed
			{
				// Uploads the bytes that DamageEntity calls may have changed since the last frame,
				// before the mask shader samples them.
				entity.Mask.SetData(entity.CollisionBits);
				// The source drawn here is the current fringed buffer, not the original texture,
				// and it is masked by the updated bytes.
				UpdateUnfringed(maskBuffers[entity.Index], entity.Unfringed, entity.Mask);
				UpdateFringed(entity.Unfringed, maskBuffers[entity.Index]);
				graphics.SetRenderTarget(null);
				// Cleared once drawn, so hits from every fixed step since the last frame are shown.
				entity.IsMaskDirty = false;
			}
		}

		private void CreateUnscaledMask(RenderTarget2D mask, Texture2D texture)
		{
			graphics.SetRenderTarget(mask);
			graphics.Clear(Color.Transparent);

			batch.Begin(SpriteSortMode.Immediate, null, null, null, null, Shaders.PlatformGenmask);
			batch.Draw(texture, Vector2.Zero, Color.White);
			batch.End();
		}

		/// <summary>
		/// Fills the fringed target by drawing the unfringed texture through the fringe shader.
		/// </summary>
		private void CreateFringed(Texture2D unfringed, RenderTarget2D fringed)
		{
			// The shader needs the target size to step between neighbouring texels when it finds
			// edges.
			Shaders.PlatformFringe.Parameters["ViewportResolution"].SetValue(new Vector2(fringed.Width, fringed.Height));
			// The fringe colour is set only here at creation; UpdateFringed relies on the effect
			// keeping this parameter value.
			Shaders.PlatformFringe.Parameters["FringeColour"].SetValue(new Vector4(1f, 0.8f, 0.3f, 1f));
			graphics.SetRenderTarget(fringed);
			graphics.Clear(Color.Transparent);

			batch.Begin(SpriteSortMode.Immediate, null, null, null, null, Shaders.PlatformFringe);
			batch.Draw(unfringed, Vector2.Zero, Color.White);
			batch.End();
		}

		/// <summary>
		/// Draws texture through the mask shader into unfringed, with mask bound as the shader's
		/// MaskTexture.
		/// </summary>
		private void UpdateUnfringed(Texture2D texture, RenderTarget2D unfringed, Texture2D mask)
		{
			Shaders.PlatformMask.Parameters["MaskTexture"].SetValue(mask);
			graphics.SetRenderTarget(unfringed);
			graphics.Clear(Color.Transparent);

			batch.Begin(SpriteSortMode.Immediate, null, null, null, null, Shaders.PlatformMask);
			batch.Draw(texture, Vector2.Zero, Color.White);
			batch.End();
		}

		private void UpdateFringed(Texture2D unfringed, RenderTarget2D fringed)
		{
			Shaders.PlatformFringe.Parameters["ViewportResolution"].SetValue(new Vector2(fringed.Width, fringed.Height));
			graphics.SetRenderTarget(fringed);
			graphics.Clear(Color.Transparent);

			batch.Begin(SpriteSortMode.Immediate, null, null, null, null, Shaders.PlatformFringe);
			batch.Draw(unfringed, Vector2.Zero, Color.White);
			batch.End();
		}
	}
}
