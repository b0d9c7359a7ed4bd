// A platform's mask: solid white where its texture is, clear elsewhere.
uniform sampler2D Texture;
varying vec4 vTexCoord0;

void main()
{
    gl_FragColor = texture2D(Texture, vTexCoord0.xy).a > 0.0 ? vec4(1.0) : vec4(0.0);
}
