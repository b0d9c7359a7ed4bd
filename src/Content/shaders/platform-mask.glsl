// Draws the texture only where MaskTexture is set. The mask is either a colour render target or
// an Alpha8 texture, which OpenGL holds as luminance, so its red channel is read.
uniform sampler2D Texture;
uniform sampler2D MaskTexture;
varying vec4 vTexCoord0;

void main()
{
    gl_FragColor = texture2D(Texture, vTexCoord0.xy) * texture2D(MaskTexture, vTexCoord0.xy).r;
}
