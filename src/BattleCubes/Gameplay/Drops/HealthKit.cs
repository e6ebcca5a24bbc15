using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BattleCubes.Gameplay.Drops
{
    /// <summary>
    /// A pickup that sits at a fixed spot and spins, with a sphere of radius 1 used for pickup
    /// tests.
    /// </summary>
    public class HealthKit
    {
        //Load Health
        public Vector3 pos = new Vector3(10, -1, 30);
        //Rotation
        Vector3 rot = new Vector3(0, 0, 0);
        //3D Model
        Model model;
        //Bounding Sphere
        BoundingSphere bs = new BoundingSphere();

        public void Initialize(Model kitModel, Vector3 position)
        {
            model = kitModel;
            pos = position;
            // The sphere is set only here from the spawn position; moving pos afterwards leaves
            // the pickup sphere where it was.
            bs.Center = pos;
            bs.Radius = 1f;

        }

        /// <summary>
        /// BoundingSphere is a struct, so callers get a copy and cannot move the stored sphere
        /// through this property.
        /// </summary>
        public BoundingSphere getBoundingSphere
        {
            get { return bs; }
        }

        public void Update(GameTime gameTime)
        {
            // Spin is per frame, not per second: at the fixed 60 frames a second set in Game1 this
            // is 3 radians a second, about one turn every 2.1 seconds.
            rot.Y += 0.05f;
        }

        /// <summary>
        /// cameraRotation, aspectRatio, fov and the near and far distances are not read here; the
        /// projection comes ready-made in proj.
        /// </summary>
        public void Draw(Vector3 cameraPosition, Vector3 cameraRotation, Vector3 cameraLookat, float aspectRatio, float fov, float nearDistance, float farDistance, string effectName, Matrix proj)
        {
            Matrix view = Matrix.CreateLookAt(cameraPosition, cameraLookat, new Vector3(0f, 1f, 0f));

            // Bones and meshes come from the shared Game1.healthKit model rather than the model
            // passed to Initialize, so every kit draws the same mesh whatever model it was given.
            Matrix[] transforms = new Matrix[Game1.healthKit.Bones.Count];
            Game1.healthKit.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in Game1.healthKit.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // effectName must be a technique present in the replacement effect, or the
                    // lookup returns null and the assignment leaves no usable technique.
                    effect.CurrentTechnique = effect.Techniques[effectName];
                    // Rotation is applied before translation so the kit spins about its own origin
                    // instead of orbiting the world origin.
                    Matrix world = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(rot.Y) * Matrix.CreateTranslation(pos);
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(proj);
                }
                mesh.Draw();
            }
        }
    }
}
