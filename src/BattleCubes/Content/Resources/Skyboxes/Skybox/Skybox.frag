// Skybox: samples the sky cube in the direction from the camera.
uniform samplerCube SkyBoxTexture;

varying vec3 vDirection;

void main()
{
    gl_FragColor = textureCube(SkyBoxTexture, normalize(vDirection));
}
