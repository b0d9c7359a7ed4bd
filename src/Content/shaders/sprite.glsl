// The world's sprites. The draw colour's alpha selects the effect (src/Render/EffectType.cs):
// None (0) draws the texture as it is, OpaqueTint (0.1) takes the colour's rgb with the texture's
// alpha, Pulse (0.2) scales the texture by PulseValue; any other alpha tints as SpriteBatch does.
uniform sampler2D Texture;
uniform float PulseValue;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 texture = texture2D(Texture, vTexCoord0.xy);
    float selector = vFrontColor.a;
    if (selector < 0.5 / 255.0)
        gl_FragColor = texture;
    else if (abs(selector - 0.1) < 1.5 / 255.0)
        gl_FragColor = vec4(vFrontColor.rgb * texture.a, texture.a);
    else if (abs(selector - 0.2) < 1.5 / 255.0)
        gl_FragColor = texture * PulseValue;
    else
        gl_FragColor = texture * vFrontColor;
}
