// CartoonEffect, technique NormalDepth: the normal in rgb, the depth in alpha.
varying vec3 vNormal;
varying float vDepth;

void main()
{
    gl_FragColor = vec4(normalize(vNormal) * 0.5 + 0.5, clamp(vDepth, 0.0, 1.0));
}
