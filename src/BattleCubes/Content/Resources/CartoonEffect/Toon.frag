// CartoonEffect, technique Toon: diffuse light from a fixed direction in three bands, times the
// texture when TextureEnabled is set.
uniform vec4 TextureEnabled;
uniform sampler2D Texture;

varying vec3 vNormal;
varying vec2 vTexCoord;

void main()
{
    float light = max(dot(normalize(vNormal), normalize(vec3(0.25, 0.55, -0.8))), 0.0);
    float band = light > 0.7 ? 1.0 : (light > 0.35 ? 0.75 : 0.5);
    vec4 color = TextureEnabled.x > 0.5 ? texture2D(Texture, vTexCoord) : vec4(1.0);
    gl_FragColor = vec4(color.rgb * band, color.a);
}
