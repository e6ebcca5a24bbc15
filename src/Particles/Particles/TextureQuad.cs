using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Particles.Particles
{
    /// <summary>
    /// A texture on a quad of the given size, centred on its origin in the XY plane, drawn at an
    /// adjustable alpha.
    /// </summary>
    public class TextureQuad
    {
        readonly GraphicsDevice graphicsDevice;
        readonly BasicEffect effect;
        readonly VertexPositionTexture[] vertices;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphicsDevice">The graphics device the quad is drawn on</param>
        /// <param name="texture">Texture2D drawn on the quad</param>
        /// <param name="width">Width of the quad in world units</param>
        /// <param name="height">Height of the quad in world units</param>
        public TextureQuad(GraphicsDevice graphicsDevice, Texture2D texture, int width, int height)
        {
            this.graphicsDevice = graphicsDevice;

            float halfWidth = width / 2f;
            float halfHeight = height / 2f;
            vertices = new VertexPositionTexture[]
            {
                new VertexPositionTexture(new Vector3(-halfWidth, halfHeight, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(halfWidth, halfHeight, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(-halfWidth, -halfHeight, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(halfWidth, -halfHeight, 0), new Vector2(1, 1)),
            };

            effect = new BasicEffect(graphicsDevice);
            effect.Texture = texture;
            effect.TextureEnabled = true;
            effect.Alpha = 1f;
        }

        /// <summary>
        /// Alpha the texture is drawn with
        /// </summary>
        public float Alpha
        {
            get { return effect.Alpha; }
            set { effect.Alpha = value; }
        }

        /// <summary>
        /// Draw the quad in 3D.
        /// </summary>
        public void Draw(Matrix viewMatrix, Matrix projectionMatrix, Matrix worldMatrix)
        {
            effect.View = viewMatrix;
            effect.Projection = projectionMatrix;
            effect.World = worldMatrix;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
            }
        }
    }
}
