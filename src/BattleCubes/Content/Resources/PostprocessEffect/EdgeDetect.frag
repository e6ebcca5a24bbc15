// PostprocessEffect, technique EdgeDetect: drawn by SpriteBatch over the scene, whose texture
// SpriteBatch puts in slot 0. Where the normal or depth changes across EdgeWidth pixels, the scene
// darkens by EdgeIntensity.
uniform vec4 EdgeWidth;
uniform vec4 EdgeIntensity;
uniform vec4 ScreenResolution;
uniform sampler2D SceneTexture;
uniform sampler2D NormalDepthTexture;

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 uv = vTexCoord0.xy;
    vec2 offset = EdgeWidth.x / ScreenResolution.xy;

    vec4 n1 = texture2D(NormalDepthTexture, uv + vec2(-1.0, -1.0) * offset);
    vec4 n2 = texture2D(NormalDepthTexture, uv + vec2(1.0, 1.0) * offset);
    vec4 n3 = texture2D(NormalDepthTexture, uv + vec2(-1.0, 1.0) * offset);
    vec4 n4 = texture2D(NormalDepthTexture, uv + vec2(1.0, -1.0) * offset);
    vec4 delta = abs(n1 - n2) + abs(n3 - n4);

    float normalEdge = clamp((dot(delta.xyz, vec3(1.0)) - 0.4) * 2.0, 0.0, 1.0);
    float depthEdge = clamp((delta.w - 0.01) * 20.0, 0.0, 1.0);
    float edge = clamp(normalEdge + depthEdge, 0.0, 1.0) * EdgeIntensity.x;

    gl_FragColor = vec4(texture2D(SceneTexture, uv).rgb * (1.0 - edge), 1.0);
}
