// Draws the texture, giving FringeColour to its solid pixels that border clear ones or the edge.
uniform sampler2D Texture;
uniform vec4 FringeColour;
uniform vec2 ViewportResolution;
varying vec4 vTexCoord0;

float alphaAt(vec2 uv)
{
    if (uv.x < 0.0 || uv.y < 0.0 || uv.x > 1.0 || uv.y > 1.0)
        return 0.0;
    return texture2D(Texture, uv).a;
}

void main()
{
    vec2 uv = vTexCoord0.xy;
    vec2 texel = 1.0 / ViewportResolution;
    vec4 colour = texture2D(Texture, uv);
    float around = min(min(alphaAt(uv + vec2(texel.x, 0.0)), alphaAt(uv - vec2(texel.x, 0.0))),
                       min(alphaAt(uv + vec2(0.0, texel.y)), alphaAt(uv - vec2(0.0, texel.y))));
    gl_FragColor = colour.a > 0.0 && around == 0.0 ? FringeColour : colour;
}
