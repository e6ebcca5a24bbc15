// CartoonEffect, technique NormalDepth: the view-space normal and a linear depth, the input of
// the outline pass.
// Matrices arrive as their four columns: a row vector times the matrix is four dot products.
#define TRANSFORM(p, m) vec4(dot(p, m[0]), dot(p, m[1]), dot(p, m[2]), dot(p, m[3]))

uniform vec4 World[4];
uniform vec4 View[4];
uniform vec4 Projection[4];
uniform vec4 posFixup;

attribute vec4 position;
attribute vec4 normal;

varying vec3 vNormal;
varying float vDepth;

void main()
{
    vec4 viewPosition = TRANSFORM(TRANSFORM(vec4(position.xyz, 1.0), World), View);
    gl_Position = TRANSFORM(viewPosition, Projection);
    vNormal = TRANSFORM(TRANSFORM(vec4(normal.xyz, 0.0), World), View).xyz;
    vDepth = -viewPosition.z / 1000.0;

    // MonoGame's fix-up: flip Y for render targets, half pixel offset, depth range.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
