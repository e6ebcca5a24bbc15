/*
 * Drives one local player's first-person handgun. Each Update polls mouse, keyboard and the pad of
 * the stored PlayerIndex, moves weaponOffset through a walking bob, an aim-in, an aimed sway or
 * hold, or a return to the hip pose, adjusts camera and gun field of view, then runs Fire and
 * Reload. Fire spends a round and calls CastBulletRay, which writes bullet state and hit results
 * into Game1.gamePlay.localPlayers[playerI]. Draw renders the gun with its own projection and
 * DrawHUD draws crosshair and ammo; Initialize must run first so playerI and playerIndex point at
 * the right player.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


namespace BattleCubes.Gameplay.Weapons
{
    public class Handgun
    {
        private Vector3 weaponPos = new Vector3(0, 0, 0);
        private Vector3 weaponRot = new Vector3(0, 0, 0);
        /// <summary>
        /// Gun translation in view space; the hip pose is (0.4, -0.6), the aim pose (0, -0.55), and
        /// Z is pushed by recoil and relaxes back to -1.1.
        /// </summary>
        private Vector3 weaponOffset = new Vector3(0.5f, -0.6f, -1.1f);

        /// <summary>
        /// Direction of the current bob sweep: false moves X down, true moves X up.
        /// </summary>
        private bool horizontal = false;
        /// <summary>
        /// isSight is set once aiming starts and isSightUP once the gun reaches the aim pose; both
        /// clear only when the gun is exactly back at the hip pose.
        /// </summary>
        private bool isSight = false;
        private bool isSightUP = false;

        /// <summary>
        /// Degrees. cameraFov is pushed to the player's camera on each aiming or returning frame;
        /// gunFov only feeds this gun's own projection in Draw.
        /// </summary>
        private float cameraFov = 60;
        private float gunFov = 60;

        /// <summary>
        /// Millisecond counters grown by frame time in Update. reloadMilliseconds starts at 1000,
        /// so the 1500 ms fire lock in Fire lifts about 500 ms after the gun is created.
        /// </summary>
        private int elapsedMilliseconds = 0;
        private int reloadMilliseconds = 1000;
        private int magazine = 15;
        private int totalAmmo = 100;
        private int maxMagazine = 15;
        private int maxAmmo = 500;
        private int crosshair = 0;
        private int weaponDamage = 20;
        private int playerI = 0;
        private bool canFire;
        private PlayerIndex playerIndex;
        /// <summary>
        /// A field initializer, so Game1.handgunModel_FPS must already be loaded when a Handgun is
        /// constructed.
        /// </summary>
        private Model model = Game1.handgunModel_FPS;

        public void Initialize(int p, PlayerIndex pi)
        {
            playerI = p;
            playerIndex = pi;
        }

        /// <summary>
        /// Adds ammo and clamps at maxAmmo: 450 plus 100 gives 500.
        /// </summary>
        public int GiveAmmo
        {
            set
            {
                totalAmmo += value;
                if (totalAmmo > maxAmmo)
                    totalAmmo = maxAmmo;
            }
        }

        public void Update(GameTime gameTime, bool isWalking)
        {
            elapsedMilliseconds += gameTime.ElapsedGameTime.Milliseconds;
            reloadMilliseconds += gameTime.ElapsedGameTime.Milliseconds;

            MouseState mouseState = Mouse.GetState();
            KeyboardState keyState = Keyboard.GetState();
            GamePadState gamePadState = GamePad.GetState(playerIndex);

            // The bob runs only while walking with no aim input and no aim state left over;
            // otherwise the chain below picks aim-in, aimed sway, aimed hold or return to hip.
            if (isWalking && mouseState.RightButton != ButtonState.Pressed &&
                    gamePadState.Triggers.Left < 0.5f && isSight == false && isSightUP == false)
            {
                // X sweeps between 0.3 and 0.4 at 0.006 per frame; Y falls while X is above 0.35
                // and rises below it, so the gun dips and comes back on each sweep.
                if (weaponOffset.X >= 0.3f && horizontal == false)
                {
                    weaponOffset.X -= 0.006f;

                    if (weaponOffset.X >= 0.35f)
                    {
                        weaponOffset.Y -= 0.005f;
                    }
                    else
                    {
                        weaponOffset.Y += 0.005f;

                    }
                }
                else if (horizontal == true && weaponOffset.X <= 0.4f)
                {
                    weaponOffset.X += 0.006f;

                    if (weaponOffset.X >= 0.35f)
                    {
                        weaponOffset.Y += 0.005f;
                    }
                    else
                    {
                        weaponOffset.Y -= 0.005f;
                    }
                }


                // At either end the sweep flips and Y is reset to -0.6, so step mismatches can't
                // build up over many sweeps.
                if (weaponOffset.X <= 0.3f)
                {
                    horizontal = true;
                    weaponOffset.Y = -0.6f;
                }
                if (weaponOffset.X >= 0.4f)
                {
                    horizontal = false;
                    weaponOffset.Y = -0.6f;
                }
            }
            else
            {


                // Aim-in: hides the crosshair and lowers both FOVs 3 degrees a frame; the camera
                // goes 60, 57, 54, 51, 48 and stops, the gun stops at 45.
                if ((mouseState.RightButton == ButtonState.Pressed || gamePadState.Triggers.Left > 0.5f) && isSightUP == false)
                {
                    isSight = true;
                    crosshair = 1;

                    if (cameraFov > 50)
                        cameraFov -= 3;

                    if (gunFov > 45)
                        gunFov -= 3;

                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);

                    // X slides toward 0 by 0.05 a frame and Y is lifted to -0.55; the clamps land
                    // both exactly on target so the float equality test can pass.
                    if (weaponOffset.X >= 0)
                        weaponOffset.X -= 0.05f;

                    if (weaponOffset.Y <= -0.6f)
                        weaponOffset.Y += 0.05f;

                    if (weaponOffset.X <= 0)
                        weaponOffset.X = 0;

                    if (weaponOffset.Y >= -0.6)
                        weaponOffset.Y = -0.55f;

                    if (weaponOffset.X == 0 && weaponOffset.Y == -0.55f)
                        isSightUP = true;
                }
                else if ((mouseState.RightButton == ButtonState.Pressed || gamePadState.Triggers.Left > 0.5f) && isSightUP == true && isWalking == true)
                {

                    if (cameraFov > 50)
                        cameraFov -= 3;

                    if (gunFov > 45)
                        gunFov -= 3;

                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);

                    if (weaponOffset.X >= -0.05 && horizontal == false)
                    {
                        weaponOffset.X -= 0.005f;

                        if (weaponOffset.X >= 0f)
                        {
                            weaponOffset.Y -= 0.003f;
                        }
                        else
                        {
                            weaponOffset.Y += 0.003f;

                        }


                    }
                    else if (horizontal == true && weaponOffset.X <= 0.05f)
                    {
                        weaponOffset.X += 0.005f;

                        if (weaponOffset.X >= 0f)
                        {
                            weaponOffset.Y += 0.003f;
                        }
                        else
                        {
                            weaponOffset.Y -= 0.003f;
                        }
                    }

                    // At each end of the sway, flip direction and re-anchor Y to a fixed height.
                    if (weaponOffset.X <= -0.05f)
                    {
                        horizontal = true;
                        weaponOffset.Y = -0.5169998f;
                    }
                    if (weaponOffset.X >= 0.05f)
                    {
                        horizontal = false;
                        weaponOffset.Y = -0.5169998f;
                    }
                }
                else if ((isSightUP == true && isWalking == false) && (mouseState.RightButton == ButtonState.Pressed || gamePadState.Triggers.Left > 0.5f))
                {

                    if (cameraFov > 50)
                        cameraFov -= 3;

                    if (gunFov > 45)
                        gunFov -= 3;

                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);



                    if (weaponOffset.X < 0)
                        weaponOffset.X += 0.005f;
                    else if (weaponOffset.X > 0)
                        weaponOffset.X -= 0.005f;

                    if (weaponOffset.Y > -0.55f)
                        weaponOffset.Y -= 0.005f;
                    else
                        if (weaponOffset.Y < -0.55)
                            weaponOffset.Y += 0.005f;


                }
                else
                {

                    // Return to hip: FOVs rise 3 degrees a frame, capped at 60, and the gun moves
                    // 0.05 a frame back toward (0.4, -0.6).
                    if (cameraFov < 60)
                        cameraFov += 3;

                    if (cameraFov > 60)
                        cameraFov = 60;

                    if (gunFov < 60)
                        gunFov += 3;

                    if (gunFov > 60)
                        gunFov = 60;

                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);

                    if (weaponOffset.X <= 0.4f)
                        weaponOffset.X += 0.05f;

                    if (weaponOffset.Y >= -0.6)
                        weaponOffset.Y -= 0.05f;

                    // The tests use doubles, but assigning 0.4f and -0.6f leaves exact float
                    // values, so the equality below can succeed and clear the aim state.
                    if (weaponOffset.X >= 0.4)
                        weaponOffset.X = 0.4f;

                    if (weaponOffset.Y <= -0.6)
                        weaponOffset.Y = -0.6f;

                    if (weaponOffset.X == 0.4f && weaponOffset.Y == -0.6f)
                    {
                        isSight = false;
                        isSightUP = false;
                        crosshair = 0;
                    }
                }
            }
            Fire(mouseState, gamePadState);
            Reload(keyState, gamePadState);

        }

        /// <summary>
        /// Needs more than 700 ms since the last reload, then refills from totalAmmo. Example:
        /// magazine 4 with totalAmmo 30 gives 15 and 19; magazine 4 with totalAmmo 5 gives 9 and 0.
        /// </summary>
        public void Reload(KeyboardState keyState, GamePadState gamePadState)
        {
            if (keyState.IsKeyDown(Keys.R) || gamePadState.Buttons.X == ButtonState.Pressed)
            {
                if (reloadMilliseconds > 700)
                {
                    // Resetting the counter also makes Fire refuse shots for the next 1500 ms.
                    reloadMilliseconds = 0;
                    Game1.handgun_reload.Play();

                    int rl = maxMagazine - magazine;

                    if (rl <= totalAmmo)
                    {
                        magazine = maxMagazine;
                        totalAmmo = totalAmmo - rl;
                    }
                    else
                    {
                        magazine = magazine + totalAmmo;
                        totalAmmo = 0;
                    }

                }
            }
        }

        /// <summary>
        /// One shot per press: canFire is set only on a frame with both fire inputs released and is
        /// cleared by a shot, so holding the input fires once.
        /// </summary>
        public void Fire(MouseState mouseState, GamePadState gamePadState)
        {
            if (mouseState.LeftButton == ButtonState.Pressed || gamePadState.Triggers.Right > 0.5f)
            {
                if (canFire == true)
                {
                    if (reloadMilliseconds < 1500)
                    {
                        GamePad.SetVibration(playerIndex, 0f, 0f);
                        return;
                    }

                    if (elapsedMilliseconds > 1)
                    {
                        elapsedMilliseconds = 5;

                        // Cleared before the ammo check, so an empty magazine also clicks only
                        // once per press.
                        canFire = false;

                        if (magazine <= 0)
                        {
                            Game1.assault_empty.Play();
                            GamePad.SetVibration(playerIndex, 0f, 0f);
                            return;
                        }
                        // Rumble lasts one frame: on the next frame with the input still held,
                        // canFire is false and the else branch stops it.
                        GamePad.SetVibration(playerIndex, 1f, 1f);

                        Game1.handgun_fire.Play(0.5f, 0, 0);

                        magazine -= 1;

                        CastBulletRay();

                        // Recoil kick. Counting the shot frame, the decay below takes Z from -1.0
                        // back to about -1.1 in five 0.02 steps and the tilt from 0.08 to about 0
                        // in four.
                        weaponOffset.Z += 0.1f;
                        weaponRot.X += 0.08f;

                        // Changes the player's camera pitch by -0.01 radians per shot.
                        Game1.gamePlay.localPlayers[playerI].cameraRotation.X -= 0.01f;
                    }
                }
                else
                    GamePad.SetVibration(playerIndex, 0f, 0f);
            }
            else
            {
                GamePad.SetVibration(playerIndex, 0f, 0f);

                canFire = true;
            }

            if (weaponOffset.Z > -1.1f)
                weaponOffset.Z -= 0.02f;

            if (weaponRot.X > 0f)
                weaponRot.X -= 0.02f;
        }

        /// <summary>
        /// Aims from the player's camera: origin is cameraPosition raised by upwards, direction is
        /// cameraReference turned by pitch (X) then yaw (Y); rayLookAt minus rayPos is just rayDir,
        /// so bulletDir is that direction.
        /// </summary>
        public void CastBulletRay()
        {
            Vector3 rayPos = Game1.gamePlay.localPlayers[playerI].cameraPosition + new Vector3(0, Game1.gamePlay.localPlayers[playerI].upwards, 0);

            Matrix cameraRotation = Matrix.CreateRotationX(Game1.gamePlay.localPlayers[playerI].cameraRotation.X) * Matrix.CreateRotationY(Game1.gamePlay.localPlayers[playerI].cameraRotation.Y);
            Vector3 rayDir = Vector3.Transform(Game1.gamePlay.localPlayers[playerI].cameraReference, cameraRotation);

            Vector3 rayLookAt = rayPos + rayDir;

            Game1.gamePlay.localPlayers[playerI].bulletDir = rayLookAt - rayPos;
            Game1.gamePlay.localPlayers[playerI].bulletPos = rayPos;
            Game1.gamePlay.localPlayers[playerI].bulletRot = (Game1.gamePlay.localPlayers[playerI].cameraRotation);

            Ray bulletRay = new Ray(Game1.gamePlay.localPlayers[playerI].bulletPos, Game1.gamePlay.localPlayers[playerI].bulletDir);


            // Mode 1 tests every networked gamer except the one whose gamertag matches this pad's
            // signed-in gamer; each gamer's Tag must hold its Player.
            if (Game1.gamePlay.localPlayers[playerI].gameMode == 1)
            {
                if (Game1.netCode.networkSession != null)
                {
                    foreach (NetworkGamer gamer in Game1.netCode.networkSession.AllGamers)
                    {
                        Player player = (Player)gamer.Tag;
                        player.gamertag = gamer.Gamertag;
                        if (gamer.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                        {
                            // Any intersection, even with a friendly or dead target, shows the hit
                            // marker; damage is recorded only for a live hostile hit at a positive
                            // distance.
                            if (bulletRay.Intersects(player.BSP).HasValue == true)
                            {
                                Game1.gamePlay.localPlayers[playerI].hasHitPlayer = true;
                                Game1.gamePlay.localPlayers[playerI].fadeHitPlayer = 1f;

                                if (!player.isFriendly && !player.isDead)
                                {
                                    float distance = (float)bulletRay.Intersects(player.BSP);
                                    if (distance > 0.0f)
                                    {
                                        // Only the victim's gamertag and damage are stored; health
                                        // isn't changed in this branch. If several gamers are hit,
                                        // the last one in AllGamers wins.
                                        Game1.gamePlay.localPlayers[playerI].gamertagHit = gamer.Gamertag;
                                        Game1.gamePlay.localPlayers[playerI].bulletDamage = weaponDamage;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Modes above 1 test the player's bots instead; these lose Health directly and the bot
            // id goes into gamertagHit.
            if (Game1.gamePlay.localPlayers[playerI].gameMode > 1)
            {
                foreach (Player player in Game1.gamePlay.localPlayers[playerI].bots)
                {
                    if (bulletRay.Intersects(player.BSP).HasValue == true)
                    {
                        Game1.gamePlay.localPlayers[playerI].hasHitPlayer = true;
                        Game1.gamePlay.localPlayers[playerI].fadeHitPlayer = 1f;

                        if (!player.isFriendly && !player.isDead)
                        {
                            float distance = (float)bulletRay.Intersects(player.BSP);
                            if (distance > 0.0f)
                            {
                                Game1.gamePlay.localPlayers[playerI].gamertagHit = player.id;
                                Game1.gamePlay.localPlayers[playerI].bulletDamage = weaponDamage;

                                player.Health -= weaponDamage;
                            }
                        }
                    }
                }
            }
            // A Bullet is added to the player's list for every shot, hit or miss, and
            // hasFiredBullet is raised.
            Bullet b = new Bullet(Game1.gamePlay.localPlayers[playerI].bulletPos, Game1.gamePlay.localPlayers[playerI].bulletDir, Game1.gamePlay.localPlayers[playerI].bulletRot, Vector3.Zero);
            Game1.gamePlay.localPlayers[playerI].bullets.Add(b);
            Game1.gamePlay.localPlayers[playerI].hasFiredBullet = true;
        }

        /// <summary>
        /// Draws in view space: the world matrix carries the whole placement and View is left as
        /// the effect has it, while the projection is rebuilt from gunFov with near 0.3 and far
        /// 100, so aiming zoom on the gun is separate from the scene.
        /// </summary>
        public void Draw(float aspectRatio, float fov, float nearDistance, float farDistance, String effectName)
        {

            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // The foreach casts each effect, so every effect of the model must be a
                // BasicEffect.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    // Bone, then pitch, yaw and roll, then weaponOffset, so recoil tilt pivots at
                    // the gun's own origin before it is placed.
                    effect.World = transforms[mesh.ParentBone.Index] *
                    Matrix.CreateRotationX(weaponRot.X) *
                    Matrix.CreateRotationY(weaponRot.Y) *
                    Matrix.CreateRotationZ(weaponRot.Z) *
                    Matrix.CreateTranslation(weaponOffset);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(gunFov), aspectRatio, 0.3f, 100);

                }

                mesh.Draw();
            }

        }

        /// <summary>
        /// Opens and closes its own SpriteBatch pass, so it must not be called inside another
        /// Begin/End; the font always comes from local player 0.
        /// </summary>
        public void DrawHUD(SpriteBatch spriteBatch, GraphicsDevice gd)
        {
            SpriteFont font = Game1.gamePlay.localPlayers[0].font;

            spriteBatch.Begin();


            // Half the glyph size as origin centers the "+" on the viewport; it is drawn only
            // while crosshair is 0, that is, when not aiming.
            Vector2 cN = font.MeasureString("+") / 2;
            Vector2 dO = new Vector2(150, 100);

            if (crosshair == 0)
                spriteBatch.DrawString(font, "+", new Vector2(gd.Viewport.Width / 2, gd.Viewport.Height / 2),
 Color.White,
     0f,
     cN,
     1.0f,
     SpriteEffects.None,
     0.5f);

            dO = new Vector2(150, Game1.graphics.GraphicsDevice.Viewport.Height - 150);
            spriteBatch.DrawString(font, "Current Mag - " + Convert.ToString(magazine), dO, Color.LightGreen);
            dO = new Vector2(150, Game1.graphics.GraphicsDevice.Viewport.Height - 100);
            spriteBatch.DrawString(font, "Max Ammo - " + Convert.ToString(totalAmmo), dO, Color.LightGreen);

            cN = font.MeasureString("Press X to reload!") / 2;
            dO = new Vector2(Game1.graphics.GraphicsDevice.Viewport.Width / 2, Game1.graphics.GraphicsDevice.Viewport.Height / 2 - 50);

            // Shown only when the magazine is exactly empty, whether or not totalAmmo remains.
            if (magazine == 0)
                spriteBatch.DrawString(font, "Press X to reload!", dO, Color.Red, 0, cN, 1f, SpriteEffects.None, 1);

            spriteBatch.End();
        }
    }
}
