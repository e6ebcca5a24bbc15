/*
 * Represents a rifle pickup that spins in place in the world: Initialize sets its position and a
 * unit-radius bounding sphere for pickup tests, Update turns it about the vertical axis, and Draw
 * renders Game1.assaultRifleModel with a caller-chosen effect technique and projection.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace BattleCubes.Gameplay.Drops.Weapons
{
    public class AssaultRifle
    {
        public Vector3 riflePos = new Vector3(10, -1, 30);
        Vector3 rifleRot = new Vector3(0, 0, 0);
        private Model assaultRifleModel;

        /// <summary>
        /// Centered at the Initialize position; Update never moves it, so it stays there even if
        /// riflePos is changed later.
        /// </summary>
        BoundingSphere bs = new BoundingSphere();

        public void Initialize(Model arm, Vector3 pos)
        {
            assaultRifleModel = arm;
            riflePos = pos;
            bs.Center = riflePos;
            bs.Radius = 1f;
        }

        public BoundingSphere getBoundingSphere
        {
            get { return bs; }
        }

        public void Update(GameTime gameTime)
        {
            // Advances 0.05 radians per call, so spin speed follows frame rate; about 126 calls
            // make a full turn.
            rifleRot.Y += 0.05f;
        }

        public void Draw(Vector3 cameraPosition, Vector3 cameraRotation, Vector3 cameraLookat, float aspectRatio, float fov, float nearDistance, float farDistance, String effectName, Matrix proj)
        {
            Matrix world;
            Matrix viewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookat, new Vector3(0, 1, 0));
            Matrix[] transforms = new Matrix[Game1.assaultRifleModel.Bones.Count];
            Game1.assaultRifleModel.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in Game1.assaultRifleModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[effectName];

                    // Bone transform, then the Y spin, then the move to riflePos, so the model
                    // turns around its own origin rather than around the world origin.
                    world =  transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(rifleRot.Y) * Matrix.CreateTranslation(riflePos);

                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(proj); 
                }
                mesh.Draw();
            }
        }
    }
}
