/*
 * Models a projectile that moves five direction-lengths per update and renders itself with a
 * shader technique the caller picks. The constructor builds a fixed orientation matrix and
 * advances the spawn point one step, so a bullet starts one step ahead of the position it was
 * given. Callers call UpdateBullets once per tick, read Counter to judge how long the bullet has
 * lived, and pass the camera view and projection matrices to Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using BattleCubes.Settings;

namespace BattleCubes.Gameplay
{
    public class Bullet
    {
        Vector3 bulletDir;
        Vector3 bulletPos;
        Vector3 bulletRot;
        Model bulletModel;
        int counter = 0;
        Vector3 offset;
        Matrix rotMatrix;

        public Bullet(Vector3 bPos, Vector3 bDir, Vector3 bRot, Vector3 off)
        {
            bulletDir = bDir;
            bulletPos = bPos;
            bulletRot = bRot;
            // Built once here and reused by every Draw, so the model's orientation never changes
            // after construction. The quarter turn about X is applied first, then the pitch and
            // yaw taken from bRot.
            rotMatrix = Matrix.CreateRotationX(MathHelper.PiOver2);
            rotMatrix *= Matrix.CreateRotationX(bulletRot.X);
            rotMatrix *= Matrix.CreateRotationY(bulletRot.Y);
            offset = off;
            // Spawns one step ahead of the given point. For example, bPos (0,0,0) and bDir (0,0,1)
            // start the bullet at (0,0,5). bDir is not normalized, so the step length scales with
            // its length.
            bulletPos += (bulletDir * 5);
            bulletModel = Game1.bulletModel;
        }

        public int Counter
        {
            get { return counter; }
            set { counter = value; }
        }

        public Model BulletModel
        {
            get { return bulletModel; }
        }

        public Vector3 BPos
        {
            get { return bulletPos; }
        }

        public Vector3 BDir
        {
            get { return bulletDir; }
        }

        public Vector3 Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public void UpdateBullets()
        {
            // Moves the same step as the constructor. Counter then equals the number of updates
            // since creation.
            bulletPos += (bulletDir * 5);
            counter++;
        }
        public void Draw(GameTime gameTime, Vector3 cameraPosition, Matrix view,Vector3 cameraRotation, Vector3 cameraLookat, float fov, float nearDistance, float farDistance, Matrix proj, string effectName)
        {
            // Look up a matrix for each bone in the model.
            Matrix[] boneTransforms = new Matrix[bulletModel.Bones.Count];
            bulletModel.CopyAbsoluteBoneTransformsTo(boneTransforms);

            foreach (ModelMesh mesh in bulletModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[effectName];

                    // XNA multiplies row vectors, so these apply left to right: the bone's own
                    // transform, then the fixed orientation, then the move to the bullet's
                    // position.
                    Matrix world = boneTransforms[mesh.ParentBone.Index] * rotMatrix * Matrix.CreateTranslation(bulletPos);

                    // Set the world, view and projection parameters of the effect.
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(proj);
                }
                mesh.Draw();
            }
        }
    }
}
