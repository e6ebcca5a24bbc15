/*
 * Runs one local player's first-person assault rifle: each Update reads the mouse, keyboard and
 * this player's gamepad, moves the gun's view-space offset for walking bob or aiming down sights,
 * then calls Fire and Reload in that order. Firing is paced by two millisecond counters, casts a
 * ray from the camera, records hits on the owning player (network gamers in mode 1, bots in modes
 * above 1) and adds a Bullet to that player's list. Draw renders the gun model with its own field
 * of view, and DrawHUD draws the crosshair and ammo text. Initialize sets which entry of
 * Game1.gamePlay.localPlayers and which controller are used; until it is called both stay at their
 * defaults, index 0 and the default PlayerIndex.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using BattleCubes.Gameplay;

namespace BattleCubes.Gameplay.Weapons
{
    public class AssaultRifle
    {
        #region Variables        
        Vector3 weaponPos = new Vector3(0, 0, 0);
        /// <summary>
        /// Rotation in radians applied in Draw; only X changes, raised by recoil in Fire and eased
        /// back to 0.
        /// </summary>
        Vector3 weaponRot = new Vector3(0, 0, 0);
        /// <summary>
        /// Translation of the gun model: the rest pose is X 0.4, Y -0.6, Z -0.7, the sight pose is
        /// X 0 and Y -0.55, and Z carries recoil.
        /// </summary>
        Vector3 weaponOffset = new Vector3(0.4f, -0.6f, -0.7f);

        /// <summary>
        /// horizontal is the current sway direction, true while X grows; isSight is set once aiming
        /// starts and isSightUP once the gun reaches the sight pose; both clear only when the gun
        /// is back at rest.
        /// </summary>
        bool horizontal = false, isSight = false, isSightUP = false;

        /// <summary>
        /// cameraFov is the camera field of view and gunFov is the one used only to draw the gun,
        /// both in degrees. Each frame of aiming lowers them by 3, down to 35 and 45.
        /// </summary>
        float cameraFov = 60;
        float gunFov = 60;
        /// <summary>
        /// elapsedMilliseconds paces shots and reloadMilliseconds paces reloads; the latter starts
        /// at 1000 so the first shot is not held by the 700 ms reload lockout.
        /// </summary>
        int elapsedMilliseconds = 0, reloadMilliseconds = 1000, magazine = 30, totalAmmo = 200, maxMagazine = 30, maxAmmo = 500;
        /// <summary>
        /// crosshair set to 0 draws the "+" crosshair. Aiming sets it to 1, which hides it.
        /// </summary>
        int crosshair = 0, weaponDamage = 10, playerI = 0;
        PlayerIndex playerIndex;
        Model model = Game1.assaultRifleModel_FPS;
        bool fired = false;
        Random rand = new Random();
        #endregion

        /// <summary>
        /// Stores the localPlayers index and the controller index used for input, vibration and the
        /// signed-in gamertag.
        /// </summary>
        public void Initialize(int p, PlayerIndex pi)
        {
            playerI = p;
            playerIndex = pi;
        }
        /// <summary>
        /// Adds ammo to the reserve; in game mode 2 it also refills the magazine and skips the cap,
        /// otherwise the reserve is capped, so 450 plus 100 gives 500.
        /// </summary>
        public int GiveAmmo
        {
            set
            {
                totalAmmo += value;
                if (Game1.gamePlay.localPlayers[playerI].gameMode == 2) magazine = maxMagazine;
                else if (totalAmmo > maxAmmo) totalAmmo = maxAmmo;
            }
        }
        #region Update
        /// <summary>
        /// Both counters grow by the frame's ElapsedGameTime.Milliseconds and are only reset by a
        /// shot or a reload.
        /// </summary>
        public void Update(GameTime gameTime, bool isWalking)
        {
            elapsedMilliseconds += gameTime.ElapsedGameTime.Milliseconds;
            reloadMilliseconds += gameTime.ElapsedGameTime.Milliseconds;
            MouseState mouseState = Mouse.GetState();
            KeyboardState keyState = Keyboard.GetState();
            GamePadState gamePadState = GamePad.GetState(playerIndex);


            // Walking bob runs only while walking with neither aim input held and the gun not in
            // any aim state.
            if (isWalking && mouseState.RightButton != ButtonState.Pressed && (gamePadState.Triggers.Left < 0.5f && !isSight) && !isSightUP)
            {
                // X sweeps between 0.3 and 0.4 at 0.006 per frame, about 17 frames per sweep; Y
                // dips while X is above 0.35 and climbs back below it, so the gun traces a shallow
                // arc that is lowest at the middle.
                if (weaponOffset.X >= 0.3f && horizontal == false)
                {
                    weaponOffset.X -= 0.006f;
                    if (weaponOffset.X >= 0.35f) weaponOffset.Y -= 0.005f;
                    else weaponOffset.Y += 0.005f;
                }
                else if (horizontal && weaponOffset.X <= 0.4f)
                {
                    weaponOffset.X += 0.006f;
                    if (weaponOffset.X >= 0.35f) weaponOffset.Y += 0.005f;
                    else weaponOffset.Y -= 0.005f;
                }

                // At each end the sway direction flips and Y snaps back to -0.6, so small float
                // drift in Y does not build up over many sweeps.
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
                // Aiming in moves the gun toward the sight pose; from rest, Y becomes -0.55 on the
                // first frame and X takes about eight frames to reach 0 in steps of 0.05.
                if ((mouseState.RightButton == ButtonState.Pressed || gamePadState.Triggers.Left > 0.5f) && isSightUP == false)
                {
                    isSight = true;
                    crosshair = 1;


                    // Traced from 60, cameraFov runs 57, 54, ..., 36, 33 and then stops, since 33
                    // is not above 35; gunFov runs 60 to 45 in five steps.
                    if (cameraFov > 35) cameraFov -= 3;
                    if (gunFov > 45) gunFov -= 3;
                    // The player's camera takes the field of view in radians and is updated every
                    // aiming frame.
                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);

                    if (weaponOffset.X >= 0) weaponOffset.X -= 0.05f;
                    if (weaponOffset.Y <= -0.6f) weaponOffset.Y += 0.05f;

                    // These clamps let X and Y land exactly on 0 and -0.55, which the exact
                    // equality test below needs to set isSightUP.
                    if (weaponOffset.X <= 0) weaponOffset.X = 0;
                    if (weaponOffset.Y >= -0.6f) weaponOffset.Y = -0.55f;

                    if (weaponOffset.X == 0 && weaponOffset.Y == -0.55f) isSightUP = true;
                }
                else if (isSightUP && isWalking == true && (mouseState.RightButton == ButtonState.Pressed || gamePadState.Triggers.Left > 0.5f))
                {
                    if (cameraFov > 35f) cameraFov -= 3;
                    if (gunFov > 45) gunFov -= 3;
                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);

                    // Sway while aiming and walking is smaller: X runs between -0.05 and 0.05 at
                    // 0.005 per frame, Y moves 0.003 per frame, and Y is snapped to a fixed value
                    // at each end.
                    if (weaponOffset.X >= -0.05f && horizontal == false)
                    {
                        weaponOffset.X -= 0.005f;
                        if (weaponOffset.X >= 0) weaponOffset.Y -= 0.003f;
                        else weaponOffset.Y += 0.003f;
                    }
                    else if (horizontal && weaponOffset.X <= 0.05f)
                    {
                        weaponOffset.X += 0.005f;
                        if (weaponOffset.X >= 0) weaponOffset.Y += 0.003f;
                        else weaponOffset.Y -= 0.003f;
                    }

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
                else if (isSightUP && isWalking == false && (mouseState.RightButton == ButtonState.Pressed || gamePadState.Triggers.Left > 0.5f))
                {
                    if (cameraFov > 35) cameraFov -= 3;
                    if (gunFov > 45) gunFov -= 3;
                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);

                    // Standing still while aiming nudges X and Y toward 0 and -0.55 by 0.005 per
                    // frame.
                    if (weaponOffset.X < 0) weaponOffset.X += 0.005f;
                    else if (weaponOffset.X > 0) weaponOffset.X -= 0.005f;

                    if (weaponOffset.Y > -0.55f) weaponOffset.Y -= 0.005f;
                    else if (weaponOffset.Y < -0.55f) weaponOffset.Y += 0.005f;
                }
                else
                {
                    // This branch also runs every frame when standing without aiming, which holds
                    // the field of view at 60 and the gun at rest.
                    if (cameraFov < 60) cameraFov += 3;
                    if (cameraFov > 60) cameraFov = 60;
                    if (gunFov < 60) gunFov += 3;
                    if (gunFov > 60) gunFov = 60;
                    Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(cameraFov);

                    // Steps of 0.05 back toward X 0.4 and Y -0.6, then clamps, so the exact rest
                    // test below can pass and clear the aim flags and restore the crosshair.
                    if (weaponOffset.X <= 0.4f) weaponOffset.X += 0.05f;
                    if (weaponOffset.Y >= -0.6f) weaponOffset.Y -= 0.05f;

                    if (weaponOffset.X >= 0.4f) weaponOffset.X = 0.4f;
                    if (weaponOffset.Y <= -0.6f) weaponOffset.Y = -0.6f;

                    if (weaponOffset.X == 0.4f && weaponOffset.Y == -0.6f)
                    {
                        isSight = false;
                        isSightUP = false;
                        crosshair = 0;
                    }
                }
            }
            // Fire runs before Reload, so a reload pressed this frame only blocks shots from the
            // next frame on.
            Fire(mouseState, gamePadState);
            Reload(keyState,gamePadState);
        }
        /// <summary>
        /// A reload needs more than 700 ms since the last one and restarts the timer and sound even
        /// when the magazine is full; with 12 in the magazine and 10 in reserve, toRegain is 18, so
        /// the magazine becomes 22 and the reserve 0.
        /// </summary>
        public void Reload(KeyboardState keyState,GamePadState gamePadState)
        {
            if (keyState.IsKeyDown(Keys.R) || gamePadState.Buttons.X == ButtonState.Pressed)
            {
                if (reloadMilliseconds > 700)
                {
                    reloadMilliseconds = 0;
                    Game1.assault_reload.Play();
                    int toRegain = maxMagazine - magazine;
                    if (toRegain <= totalAmmo)
                    {
                        magazine = maxMagazine;
                        totalAmmo -= toRegain;
                    }
                    else
                    {
                        magazine += totalAmmo;
                        totalAmmo = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Shots are blocked for 700 ms after a reload and spaced more than 70 ms apart; an empty
        /// magazine plays the empty sound at that same pace.
        /// </summary>
        public void Fire(MouseState mouseState, GamePadState gamePadState)
        {
            if (mouseState.LeftButton == ButtonState.Pressed || gamePadState.Triggers.Right > 0.5f)
            {
                // Returning here also skips the recoil easing at the end of this method for that
                // frame.
                if (reloadMilliseconds < 700) { GamePad.SetVibration(playerIndex, 0, 0); return; }
                if (elapsedMilliseconds > 70)
                {
                    elapsedMilliseconds = 0;
                    if (magazine <= 0) { Game1.assault_empty.Play(); GamePad.SetVibration(playerIndex, 0, 0); return; }
                    else
                    {
                        GamePad.SetVibration(playerIndex, 0.5f, 0.5f);
                        Game1.assault_fire.Play(0.5f, 0f, 0f); magazine--;

                        CastBulletRay();
                        // Recoil: the gun moves 0.1 toward the camera and tilts 0.08 rad, and the
                        // camera pitch rises by 0.01. The last two lines of Fire ease the gun back
                        // by 0.02 per frame.
                        weaponOffset.Z += 0.1f;
                        weaponRot.X += 0.08f;

                        Game1.gamePlay.localPlayers[playerI].cameraRotation.X -= 0.01f;

                        fired = true;
                    }
                }
            }
            else GamePad.SetVibration(playerIndex, 0, 0);
            // These run on every call whatever the input; after one shot Z goes from -0.6 back to
            // -0.7 in about five frames.
            if (weaponOffset.Z > -0.7f) weaponOffset.Z -= 0.02f;
            if (weaponRot.X > 0) weaponRot.X -= 0.02f;
        }
        /// <summary>
        /// The eye point is the camera position raised by upwards; cameraReference is turned by
        /// pitch then yaw, and since targetPos is eye plus that vector, bulletDir equals the turned
        /// reference.
        /// </summary>
        public void CastBulletRay()
        {
            Vector3 cameraWorldPos = Game1.gamePlay.localPlayers[playerI].cameraPosition + new Vector3(0, Game1.gamePlay.localPlayers[playerI].upwards, 0);
            Matrix transform = Matrix.CreateRotationX(Game1.gamePlay.localPlayers[playerI].cameraRotation.X) * Matrix.CreateRotationY(Game1.gamePlay.localPlayers[playerI].cameraRotation.Y);
            Vector3 cameraReference = Vector3.Transform(Game1.gamePlay.localPlayers[playerI].cameraReference, transform);
            Vector3 targetPos = cameraWorldPos + cameraReference;
            Game1.gamePlay.localPlayers[playerI].bulletDir = targetPos - cameraWorldPos;
            Game1.gamePlay.localPlayers[playerI].bulletPos = cameraWorldPos;

            Game1.gamePlay.localPlayers[playerI].bulletRot = Game1.gamePlay.localPlayers[playerI].cameraRotation;

            Ray ray = new Ray(Game1.gamePlay.localPlayers[playerI].bulletPos, Game1.gamePlay.localPlayers[playerI].bulletDir);
            // In mode 1 every session gamer except the one whose gamertag matches this
            // controller's signed-in gamer is tested.
            if (Game1.gamePlay.localPlayers[playerI].gameMode == 1)
            {
                if (Game1.netCode.networkSession != null)
                    foreach (NetworkGamer networkGamer in Game1.netCode.networkSession.AllGamers)
                    {
                        Player player = networkGamer.Tag as Player;

                        player.gamertag = networkGamer.Gamertag;
                        if (networkGamer.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                        {
                            // Any hit sets the hit marker, even on a friendly or dead player; only
                            // a living enemy at positive distance records the gamertag and damage,
                            // and in mode 1 health is not changed here.
                            if (ray.Intersects(player.BSP) != null)
                            {
                                Game1.gamePlay.localPlayers[playerI].hasHitPlayer = true;
                                Game1.gamePlay.localPlayers[playerI].fadeHitPlayer = 1f;
                                if (player.isFriendly == false && player.isDead == false)
                                {
                                    float dist = (float)ray.Intersects(player.BSP);
                                    if (dist > 0)
                                    {
                                        Game1.gamePlay.localPlayers[playerI].gamertagHit = networkGamer.Gamertag;
                                        Game1.gamePlay.localPlayers[playerI].bulletDamage = weaponDamage;
                                    }
                                }
                            }
                        }
                    }
            }
            // In modes above 1 each bot the ray crosses loses weaponDamage health, and gamertagHit
            // ends as the last such bot in list order.
            if(Game1.gamePlay.localPlayers[playerI].gameMode > 1)
            {
                foreach(Player p in Game1.gamePlay.localPlayers[playerI].bots)
                {
                    if(ray.Intersects(p.BSP) != null)
                    {
                        Game1.gamePlay.localPlayers[playerI].hasHitPlayer = true;
                        Game1.gamePlay.localPlayers[playerI].fadeHitPlayer = 1f;
                        if (p.isFriendly == false && p.isDead == false)
                        {
                            float dist = (float)ray.Intersects(p.BSP);
                            if (dist > 0)
                            {
                                Game1.gamePlay.localPlayers[playerI].gamertagHit = p.id;
                                Game1.gamePlay.localPlayers[playerI].bulletDamage = weaponDamage;
                                p.Health -= weaponDamage;
                            }
                        }
                    }
                }
            }

            // The bullet starts at the eye point with the ray direction and camera rotation, and
            // hasFiredBullet marks that a shot was made.
            Bullet bullet = new Bullet(Game1.gamePlay.localPlayers[playerI].bulletPos, Game1.gamePlay.localPlayers[playerI].bulletDir, Game1.gamePlay.localPlayers[playerI].bulletRot, Vector3.Zero);
            Game1.gamePlay.localPlayers[playerI].bullets.Add(bullet);
            Game1.gamePlay.localPlayers[playerI].hasFiredBullet = true;
        }
        #endregion
        #region Draw
        /// <summary>
        /// Only aspectRatio is used among the parameters; the projection comes from gunFov with
        /// near 0.3 and far 100, so the gun's zoom differs from the camera's.
        /// </summary>
        public void Draw(float aspectRatio, float fov, float nearDistance, float farDistance, string effectName)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();


                    // Rotations come before the translation, so recoil tilts the gun about its own
                    // origin before it is placed at weaponOffset.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(weaponRot.X) * Matrix.CreateRotationY(weaponRot.Y) * Matrix.CreateRotationZ(weaponRot.Z) * Matrix.CreateTranslation(weaponOffset);

                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(gunFov),aspectRatio,0.3f,100f);
                }

                mesh.Draw();
            }
        }
        #endregion
        #region DrawHUD
        /// <summary>
        /// The font always comes from local player 0 whatever this rifle's player index is.
        /// </summary>
        public void DrawHUD(SpriteBatch spriteBatch, GraphicsDevice gd)
        {
            SpriteFont font = Game1.gamePlay.localPlayers[0].font;
            spriteBatch.Begin();
            // Using half the string size as the origin centers the crosshair on the screen center.
            Vector2 offset = font.MeasureString("+") / 2;
            Vector2 stringpos = new Vector2(150,100);
            if(crosshair == 0)
            spriteBatch.DrawString(font, "+", new Vector2(gd.Viewport.Width / 2, gd.Viewport.Height / 2), Color.White, 0, offset, 1, SpriteEffects.None, 0.5f);

            // Magazine and reserve counts sit 150 px from the left edge, 150 and 100 px above the
            // bottom.
            stringpos = new Vector2(150,Game1.graphics.GraphicsDevice.Viewport.Height - 150);
            spriteBatch.DrawString(font, "Current Mag - " + Convert.ToString(magazine), stringpos, Color.LightGreen);
            stringpos = new Vector2(150, Game1.graphics.GraphicsDevice.Viewport.Height - 100);
            spriteBatch.DrawString(font, "Max Ammo - " + Convert.ToString(totalAmmo), stringpos, Color.LightGreen);

            stringpos = new Vector2(Game1.graphics.GraphicsDevice.Viewport.Width - 320, Game1.graphics.GraphicsDevice.Viewport.Height - 100);
            offset = font.MeasureString("Press X to reload!") / 2;
            // The reload prompt is centered 50 px above the screen middle and appears only when
            // the magazine is exactly 0.
            stringpos = new Vector2(Game1.graphics.GraphicsDevice.Viewport.Width / 2, Game1.graphics.GraphicsDevice.Viewport.Height / 2 - 50);
            if (magazine == 0)
            spriteBatch.DrawString(font, "Press X to reload!", stringpos, Color.Red,0,offset,1,SpriteEffects.None,1);

            if (fired)
            {
                fired = false;
            }
            spriteBatch.End();
        }
        #endregion

    }
}
