/*
 * Renders a spinning weapon model and exposes a small bounding sphere at its position. Initialize
 * sets the position and the sphere. Update advances a Y-axis spin on each call. Draw combines the
 * shared Game1.handgunModel bone transforms with that spin and position for each mesh.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BattleCubes.Gameplay.Drops.Weapons
{
    /// <summary>
    /// Class used to draw handgun to the scene.
    /// </summary>
    public class Handgun
    {
        Model model;
        public Vector3 wepPos = new Vector3(10f,-1f,30f);
        Vector3 wepRot = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Radius 1 and centre are set only by Initialize, so later writes to the public wepPos do
        /// not move the sphere.
        /// </summary>
        BoundingSphere bs = new BoundingSphere();

        public void Initialize(Model handgunModel, Vector3 pos)
        {
            model = handgunModel;
            

            wepPos = pos;

            bs.Center = wepPos;
            bs.Radius = 1f;
        }

        /// <summary>
        /// Gets back bounding sphere.
        /// </summary>
        public BoundingSphere getBoundingSphere
        {
            get { return bs; }
        }

        public void Update(GameTime gameTime)
        {
            // The spin grows by 0.05 radians per call and never wraps, so a full turn takes about
            // 126 updates.
            wepRot.Y = wepRot.Y + .05f;
        }

        public void Draw(Vector3 cameraPosition, Vector3 cameraRotation, Vector3 cameraLookat, float aspectRatio, float fov, float nearDistance, float farDistance, String effectName, Matrix proj)
        {
            Matrix viewMatrix = Matrix.CreateLookAt(cameraPosition,
                                           cameraLookat, new Vector3(0, 1, 0));

            Matrix[] transforms = new Matrix[Game1.handgunModel.Bones.Count];
            Game1.handgunModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in Game1.handgunModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[effectName];

                    // The bone transform comes first, then the spin about the model's origin, then
                    // the move to wepPos, so the model turns in place.
                    Matrix world = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(wepRot.Y) * Matrix.CreateTranslation(wepPos);

                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(proj);
                }

                mesh.Draw();
            }
        }
    }
}
