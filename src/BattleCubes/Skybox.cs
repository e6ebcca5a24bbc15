using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BattleCubes
{
    public class Skybox
    {
        Model skyBox;
        TextureCube skyBoxTexture;
        Effect skyBoxEffect;
        /// <summary>
        /// Scale for the cube model; the sky is clipped if this reaches beyond the projection's far
        /// plane.
        /// </summary>
        float size = 600f;

        /// <summary>
        /// Constructor. Loads the models and needed files for the skybox.
        /// </summary>
        /// <param name="skyboxTexture">The file name for the skybox file.</param>
        /// <param name="Content">The content manager. This variable comes from the game1.cs file</param>
        public Skybox(string skyboxTexture, ContentManager Content)
        {
            this.skyBox = Content.Load<Model>(@"Resources/Skyboxes/cube");
            this.skyBoxTexture = Content.Load<TextureCube>(skyboxTexture);
            this.skyBoxEffect = Content.Load<Effect>(@"Resources/Skyboxes/Skybox");
        }
        /// <summary>
        /// Draws the skybox to the scene.
        /// </summary>
        /// <param name="view">The view of the scene.</param>
        /// <param name="projection">The projection of the scene.</param>
        /// <param name="cameraPosition">The camera of the scene.</param>
        public void Draw(Matrix view, Matrix projection, Vector3 cameraPosition)
        {
            foreach (EffectPass pass in skyBoxEffect.CurrentTechnique.Passes)
            {
                foreach (ModelMesh mesh in skyBox.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // Every part is given the skybox effect, replacing the effect it was
                        // loaded with.
                        part.Effect = skyBoxEffect;
                        // Scale first, then move to the camera, so the cube stays centred on the
                        // viewer and never gets nearer as the camera moves.
                        part.Effect.Parameters["World"].SetValue(Matrix.CreateScale(size) * Matrix.CreateTranslation(cameraPosition));
                        part.Effect.Parameters["View"].SetValue(view);
                        part.Effect.Parameters["Projection"].SetValue(projection);
                        // These names must match parameters declared in the Skybox effect file.
                        part.Effect.Parameters["SkyBoxTexture"].SetValue(skyBoxTexture);
                        part.Effect.Parameters["CameraPosition"].SetValue(cameraPosition);

                    }
                    mesh.Draw();
                }
            }
        }

    }
}
