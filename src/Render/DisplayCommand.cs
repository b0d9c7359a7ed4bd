/*
 * Describes draw operations as plain values: a command type, placement, flip, a tint/effect word,
 * and two loosely typed parameters whose meaning depends on the factory used. ShaderEffect packs
 * an RGB tint with an EffectType value in the alpha byte of a Color. That Color reaches the sprite
 * shader as the SpriteBatch vertex colour when RenderSystem draws the command.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace thaums.Render
{
	internal struct ShaderEffect
	{
		public uint PackedValue;

		/// <summary>
		/// Every channel is zero, the same value a default argument of this type gives.
		/// </summary>
		public static readonly ShaderEffect None = default;

		public ShaderEffect(uint packedValue)
		{
			this.PackedValue = packedValue;
		}

		public static ShaderEffect OpaqueTint(Color rgb)
		{
			var rgbV = rgb.ToVector3();
			// Only the RGB of the argument is kept, because its alpha is replaced by the effect
			// type.
			var packed = new Color(rgbV.X, rgbV.Y, rgbV.Z, EffectType.OpaqueTint);
			return new ShaderEffect(packed.PackedValue);
		}

		public static ShaderEffect Pulse()
		{
			var packed = new Color(1f, 1f, 1f, EffectType.Pulse);
			return new ShaderEffect(packed.PackedValue);
		}

		/// <summary>
		/// Lets a ShaderEffect be passed wherever SpriteBatch expects a tint Color, reinterpreting
		/// the same 32 bits.
		/// </summary>
		public static implicit operator Color(ShaderEffect effect)
		{
			return new Color(effect.PackedValue);
		}
	}

	internal struct DisplayCommand
	{
		public CommandType Type;
		public Vector2 Offset;
		public Vector2 Scale;
		public ShaderEffect ShaderEffect;
		public SpriteEffects Flip;

		public int CommandParam1;
		public string CommandParam2;

		public static DisplayCommand Sprite(
			int textureID, Vector2? offset = null, Vector2? scale = null,
			ShaderEffect effect = default, SpriteEffects flip = SpriteEffects.None)
		{
			// The "content" tag makes RenderSystem read textureID from Textures.Data. Any other
			// value makes it index the mask buffer list instead.
			return new DisplayCommand
			{
				Type = CommandType.DrawImage,
				CommandParam1 = textureID,
				CommandParam2 = "content",
				ShaderEffect = effect,
				Offset = offset ?? Vector2.Zero,
				Scale = scale ?? Vector2.One,
				Flip = flip
			};
		}

		public static DisplayCommand Terrain(int bufferIndex, ShaderEffect effect = default)
		{
			// Tagged "generated" so bufferIndex is read from the mask buffers rather than from
			// content textures.
			return new DisplayCommand
			{
				Type = CommandType.DrawImage,
				CommandParam1 = bufferIndex,
				CommandParam2 = "generated",
				Offset = Vector2.Zero,
				Scale = Vector2.One,
				ShaderEffect = effect,
			};
		}

		public static DisplayCommand WorldText(
			int fontID, string text, Vector2? offset = null, Vector2? scale = null,
			ShaderEffect? effect = null, SpriteEffects flip = SpriteEffects.None)
		{
			// The effect is nullable here, so leaving it out gives an opaque white tint rather
			// than ShaderEffect.None.
			return new DisplayCommand
			{
				Type = CommandType.DrawText,
				ShaderEffect = effect ?? ShaderEffect.OpaqueTint(Color.White),
				Offset = offset ?? Vector2.Zero,
				Scale = scale ?? Vector2.One,
				Flip = flip,
				CommandParam1 = fontID,
				CommandParam2 = text,
			};
		}

		public static DisplayCommand UIText(
			int fontID, string text, Vector2? offset = null, Color? color = null)
		{
			// The colour is packed as given, alpha included. This suits the UI pass, whose batch
			// uses no custom effect and treats the value as a plain tint.
			return new DisplayCommand
			{
				Type = CommandType.DrawText,
				ShaderEffect = new ShaderEffect((color ?? Color.White).PackedValue),
				Offset = offset ?? Vector2.Zero,
				Scale = Vector2.One,
				Flip = SpriteEffects.None,
				CommandParam1 = fontID,
				CommandParam2 = text,
			};
		}

		public static DisplayCommand UIText(int fontID, string text, Point? offset = null, Color? color = null)
		{
			return UIText(fontID, text, offset?.ToVector2(), color);
		}

		public static DisplayCommand Box(Rectangle bounds, Color color)
		{
			// Offset and Scale carry the rectangle's corner and size; RenderSystem turns them back
			// into points and ignores the entity location for boxes.
			return new DisplayCommand
			{
				Type = CommandType.DrawBox,
				Offset = bounds.Location.ToVector2(),
				Scale = bounds.Size.ToVector2(),
				ShaderEffect = new ShaderEffect(color.PackedValue),
			};
		}
	}
}
