using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BattleCubes.Menu;

namespace BattleCubes
{
    /// <summary>
    /// Player class.
    /// </summary>
    public class Player
    {
        internal String gamertag;
        internal Vector3 playerPos;
        internal BoundingSphere bsphere;
        internal Vector3 playerRot;
        internal Texture2D gamerPicture;
        internal Model weapon;
        internal BoundingSphere targetSphere;
        internal int health = 100;
        internal int selectedWeapon = 0;
        internal bool isDead = false;
        internal int kills = 0;
        internal int deaths = 0;
        internal int hat = 0;
        internal bool isFriendly = false;
        internal String id = "";

        //Vars for remote players
        internal float currentSmoothing = 0f;//Inteprolation
        internal Vector3 simPosition = Vector3.Zero;
        internal Vector3 simRotation = Vector3.Zero;
        internal Vector3 prevPosition = Vector3.Zero;
        internal Vector3 prevRotation = Vector3.Zero;
        internal int canSmooth = 0;

        //Zombie Stuff
        Matrix rotationMatrix = Matrix.CreateRotationY(0f);
        internal bool isZombie = false;
        internal string currentTargetName = "";
        internal Vector3 currentZombieTRotation = Vector3.Zero;
        internal Vector3 currentZombieTarget = Vector3.Zero;
        internal bool isChasing = false;

        //Used for local Bots ONLY
        private Random rand = new Random();
        private float botSpeed = .5f;

        //Zombie Grace Period
        int gracePeriod = 0;
        internal bool canChase = false;

        internal bool isBoss = false;

        public Player()
        {

        }

        public Player(int i)
        {
            id = i.ToString();
            // Random.Next's upper bound is exclusive, so each bot gets a speed from 0.45 to 0.59
            // in steps of 0.01.
            botSpeed = rand.Next(45, 60) / 100f;
        }

        public Player(int i, float bspeed)
        {
            id = i.ToString();
            botSpeed = bspeed;
        }

        /// <summary>
        /// Checks player is a zombie
        /// </summary>
        public bool Zombie
        {
            get { return isZombie; }
            set { isZombie = value; }
        }

        /// <summary>
        /// Gets or sets amount of kills.
        /// </summary>
        public int Kills
        {
            get { return kills; }
            set { kills = value; }
        }

        /// <summary>
        /// Gets or sets amount of deaths.
        /// </summary>
        public int Deaths
        {
            get { return deaths; }
            set { deaths = value; }
        }

        /// <summary>
        /// Gets or sets check if dead.
        /// </summary>
        public bool Dead
        {
            get { return isDead; }
            set { isDead = value; }
        }

        /// <summary>
        /// Gets or sets bounding sphere.
        /// </summary>
        public BoundingSphere BSP
        {
            get { return bsphere; }
            set { bsphere = value; }
        }

        /// <summary>
        /// Gets or sets selected weaopn for player.
        /// </summary>
        public int SelectedWeapon
        {
            get { return selectedWeapon; }
            set { selectedWeapon = value; }
        }

        /// <summary>
        /// Gets and sets health.
        /// </summary>
        public int Health
        {
            get { return health; }
            set { health = value; }
        }

        /// <summary>
        /// Gets and sets gamer picture
        /// </summary>
        public Texture2D GamerPicture
        {
            get { return gamerPicture; }
            set { gamerPicture = value; }
        }

        public int Hat
        {
            get { return hat; }
            set { hat = value; }
        }

        /// <summary>
        /// Clears this player.
        /// </summary>
        public void ClearStats()
        {
            health = 100;
            selectedWeapon = 0;
            isDead = false;
            kills = 0;
            deaths = 0;
        }

        public Vector3 ZombieTarget
        {
            get { return currentZombieTarget; }
            set { currentZombieTarget = value; }
        }


        /// <summary>
        /// update players own position in relevance to the remote position data
        /// </summary>
        private void UpdateLocal()
        {
            playerPos = simPosition;
            playerRot = simRotation;
        }
        //Update Zombie pathfinding
        public void UpdateZombie()
        {
            // Integer division means this only passes once more than 2000 ms have accumulated,
            // e.g. 1999 / 1000 = 1 still counts as grace; canChase is never reset here, so a bot
            // stays chase-enabled once the period ends.
            if ((gracePeriod / 1000) > 1)
            {//Allow Zombie to move
                canChase = true;
            }
            else
            {//Zombie Start up Grace Period so a HUGE rush wont result at the start.
                // ElapsedGameTime.Milliseconds is only the milliseconds component of the frame
                // time, so a frame of a second or longer adds less than its full length.
                gracePeriod += Game1.pubGameTime.ElapsedGameTime.Milliseconds;            
            }

            //Zombie Gravity
            playerPos.Y = playerPos.Y - 2;
            if (playerPos.Y < 0)
                playerPos.Y = 0;

            // Movement needs both flags; isChasing alone does not move a non-zombie bot, and
            // canChase is not checked here.
            if (isZombie == true && isChasing == true)
            {//IF player is Zombie Chase Player.
                //Rotate the Zombie to face target
                currentZombieTRotation.Y = currentZombieTRotation.Y + MathHelper.ToRadians(180);

                //Move
                playerPos = playerPos + MoveZombie() * botSpeed;

                //Zombie Gravity
                if (playerPos.Y < 0)
                    playerPos.Y = 0;
            }
        }

        /// <summary>
        /// Move the zombie.
        /// </summary>
        /// <returns>Amount to move</returns>
        public Vector3 MoveZombie()
        {
            Vector3 distance = currentZombieTarget - playerPos;

            #region Calculate Direction
            // This matrix is overwritten by RotateToFace a few lines later, so only the facing
            // matrix reaches Draw.
            rotationMatrix = Matrix.CreateRotationX(distance.X) * Matrix.CreateRotationY(distance.Y);

            // If the target equals playerPos the distance is zero and normalizing it yields NaN
            // components, which then spread into playerPos.
            distance.Normalize();

            // Stored for Draw, which uses rotationMatrix instead of playerRot for living zombies.
            rotationMatrix = RotateToFace(playerPos,
                                        currentZombieTarget,
                                        Vector3.UnitY);
            #endregion

            return distance;
        }

        /// <summary>
        /// Builds a rotation matrix that faces from the source towards the destination.
        /// </summary>
        /// <param name="O">Source location</param>
        /// <param name="P">Destination PlayerPos</param>
        /// <param name="U">Up vector of the orientation.</param>
        /// <returns>Matrix</returns>
        private Matrix RotateToFace(Vector3 O, Vector3 P, Vector3 U)
        {
            // The vector points from the destination back to the source; the axes built from it
            // depend on that order.
            Vector3 OP = O - P;

            // Find the perpendicular to OP and U
            Vector3 Z = Vector3.Cross(U, OP);
            // When OP is parallel to U (target straight above or below) the cross product is zero
            // and normalizing it gives NaN.
            Vector3.Normalize(ref Z, out Z);

            // Find the perpendicular to OP and Z
            Vector3 X = Vector3.Cross(Z, U);
            Vector3.Normalize(ref X, out X);

            // Find the perpendicular to X and Z
            Vector3 Y = Vector3.Cross(X, Z);

            // The rows are Z, Y, X in that order, so the model's X axis follows Z, its Y follows Y
            // and its Z follows X; reordering them changes which way the model faces.
            Matrix M = new Matrix(Z.X, Z.Y, Z.Z, 0,
                                  Y.X, Y.Y, Y.Z, 0,
                                  X.X, X.Y, X.Z, 0,
                                   0, 0, 0, 1);

            return M;
        }

        /// <summary>
        /// Interpolates the remote player between received packets.
        /// </summary>
        /// <param name="framesBetweenPackets">uses how many packets to determine the amount of frames to slerp between.</param>
        public void UpdateRemote(int framesBetweenPackets)
        {
            // Dead remote players snap straight to the last received state and restart the warm-up
            // count.
            if (isDead)
            {
                canSmooth = 0;
                UpdateLocal();
            }
            else
            {
                // For the first 99 updates after spawning or dying the player snaps to the
                // received state with no smoothing.
                canSmooth++;

                if (canSmooth < 100)
                {
                    UpdateLocal();

                }
                else
                {
                    // Pinning the counter at 200 keeps it above the threshold and stops it growing
                    // without bound.
                    canSmooth = 200;

                    //The amount we adjust by is 1.0f divided by the frames between packets
                    float amountToAdjustCurrentLerp = 1.0f / (float)framesBetweenPackets;
                    // tick away at our smoother, lerping between our source and dest positions
                    currentSmoothing -= amountToAdjustCurrentLerp;
                    // Ensure we always remain in the 0..1 range for our lerping

                    if (currentSmoothing < 0.0f)
                        currentSmoothing = 0.0f;

                    if (currentSmoothing > 0.0f)
                    {
                        ApplySmoothing();
                    }
                    else
                    {
                        playerPos = simPosition;
                        playerRot = simRotation;
                    }
                }
            }
        }

        private void ApplySmoothing()
        {
            // The arguments run from the new state to the previous one, so currentSmoothing 1
            // means fully at prev and 0 means fully at the newest sim state.
            playerPos = Vector3.Lerp(simPosition, prevPosition, currentSmoothing);
            playerRot = Vector3.Lerp(simRotation, prevRotation, currentSmoothing);
        }

        /// <summary>
        /// Draws players model and weapon.
        /// </summary>
        /// <param name="playerModel"></param>
        /// <param name="cameraPosition"></param>
        /// <param name="cameraRotation"></param>
        /// <param name="cameraLookat"></param>
        /// <param name="aspectRatio"></param>
        /// <param name="fov"></param>
        /// <param name="nearDistance"></param>
        /// <param name="farDistance"></param>
        /// <param name="player"></param>
        /// <param name="effectName"></param>
        /// <param name="proj"></param>
        public void Draw(Model playerModel, Vector3 cameraPosition, Vector3 cameraRotation, Vector3 cameraLookat, float aspectRatio, float fov, float nearDistance, float farDistance, Player player, String effectName, Matrix proj)
        {
            if (isZombie)
            {
                if(isBoss)
                    playerModel = Game1.bossZombie;
                else
                    playerModel = Game1.zombiePlayer;
            }

            Matrix viewMatrix = Matrix.CreateLookAt(cameraPosition,
                                            cameraLookat, new Vector3(0, 1, 0));

            Matrix[] transforms = new Matrix[playerModel.Bones.Count];
            playerModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in playerModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[effectName];

                    Matrix world;

                    // Living zombies face their target through rotationMatrix plus a half turn;
                    // dead zombies and other players use playerRot.
                    if (isZombie && !isDead)
                        world = transforms[mesh.ParentBone.Index] * rotationMatrix * Matrix.CreateRotationY(MathHelper.ToRadians(180)) * Matrix.CreateTranslation(playerPos);
                    else
                        world = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(playerRot.X) * Matrix.CreateRotationY(playerRot.Y) * Matrix.CreateRotationZ(playerRot.Z) * Matrix.CreateTranslation(playerPos);

                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(proj);
                }

                mesh.Draw();
                //Updates the bounding sphere
                bsphere = mesh.BoundingSphere;
                bsphere.Center = playerPos;

                if (isBoss)
                    bsphere.Radius = bsphere.Radius * 1.5f;

                targetSphere = bsphere;
                // targetSphere is 90 times the hit radius and is a separate copy, so widening it
                // leaves bsphere unchanged.
                targetSphere.Radius = bsphere.Radius * 90;
            }

            DrawHat(hat, cameraPosition, cameraRotation, cameraLookat, proj, effectName);

            #region Weapons
            //Draw this players weapon.
            if (selectedWeapon == 0)
                weapon = null;
            else if (selectedWeapon == 1)
            {
                weapon = Game1.assaultRifleModel;
            }
            else if(selectedWeapon == 2)
            {
                weapon = Game1.handgunModel;
            }

            if (weapon != null)
            {
                transforms = new Matrix[weapon.Bones.Count];
                viewMatrix = Matrix.CreateLookAt(cameraPosition,
                                                cameraLookat, new Vector3(0, 1, 0));
                weapon.CopyAbsoluteBoneTransformsTo(transforms);

                // The offset follows the camera angle, in degrees, so the weapon stays in view as
                // the camera turns.
                Vector3 wepPos = new Vector3(-3.5f * (float)Math.Sin(MathHelper.ToRadians((cameraRotation.X - 20))), 1.5f * (float)Math.Cos(MathHelper.ToRadians((cameraRotation.Y - 90 - 20))), -1f * (float)Math.Cos(MathHelper.ToRadians((cameraRotation.X - 10))));

                foreach (ModelMesh mesh in weapon.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques[effectName];

                        // The offset is applied before rotation, so the weapon sits beside the
                        // player and turns with them; X is negated and Y turned a half turn to
                        // point it the player's way.
                        Matrix world = transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(wepPos) * Matrix.CreateRotationX(playerRot.X * -1) * Matrix.CreateRotationY(playerRot.Y - MathHelper.ToRadians(180)) * Matrix.CreateRotationZ(playerRot.Z) * Matrix.CreateTranslation(playerPos);

                        effect.Parameters["World"].SetValue(world);
                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(proj);
                    }

                    mesh.Draw();
                }
            }
            #endregion
        }

        private void DrawHat(int hat, Vector3 cameraPosition, Vector3 cameraRotation, Vector3 cameraLookat, Matrix proj, String effectName)
        {
            Model hmod;

            // Hat 0 or any value outside 1 to 6 draws no hat.
            if (hat == 1)
                hmod = Game1.cowboyHat;
            else if(hat == 2)
                hmod = Game1.styleHat;
            else if (hat == 3)
                hmod = Game1.baseballHat;
            else if (hat == 4)
                hmod = Game1.foolshat;
            else if (hat == 5)
                hmod = Game1.octopusHat;
            else if (hat == 6)
                hmod = Game1.witchHat;
            else
                return;

             Matrix[] transforms = new Matrix[hmod.Bones.Count];
                //Update viewer
                Matrix viewMatrix = Matrix.CreateLookAt(cameraPosition,
                                                cameraLookat, new Vector3(0, 1, 0));
                hmod.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in hmod.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques[effectName];

                        Matrix world = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(playerRot.X) * Matrix.CreateRotationY(playerRot.Y) * Matrix.CreateRotationZ(playerRot.Z) * Matrix.CreateTranslation(playerPos);

                        //Set the effect to the world
                        effect.Parameters["World"].SetValue(world);
                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(proj);
                    }

                    mesh.Draw();
                }
        }
    }
}
