// Skybox: the cube around the camera; the direction from the camera picks the sky's colour.
// Matrices arrive as their four columns: a row vector times the matrix is four dot products.
#define TRANSFORM(p, m) vec4(dot(p, m[0]), dot(p, m[1]), dot(p, m[2]), dot(p, m[3]))

uniform vec4 World[4];
uniform vec4 View[4];
uniform vec4 Projection[4];
uniform vec4 posFixup;
uniform vec4 CameraPosition;

attribute vec4 position;

varying vec3 vDirection;

void main()
{
    vec4 worldPosition = TRANSFORM(vec4(position.xyz, 1.0), World);
    gl_Position = TRANSFORM(TRANSFORM(worldPosition, View), Projection);
    vDirection = worldPosition.xyz - CameraPosition.xyz;

    // MonoGame's fix-up: flip Y for render targets, half pixel offset, depth range.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
