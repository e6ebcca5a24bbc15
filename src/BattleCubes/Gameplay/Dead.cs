/*
 * Runs a dead local player's respawn wait and death screen. Initialize resets the counters, Update
 * advances them each frame, and Draw shows a fading red overlay with either a countdown or a
 * next-wave message. In game modes below 3, timeTillSpawn drops by one for each 1000 ms built up.
 * Otherwise it is zeroed when SpawnBots.waveNumber changes from the value first recorded. Once
 * timeTillSpawn is at or below zero, Update restores the player at index playerI in
 * Game1.gamePlay.localPlayers.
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
using Microsoft.Xna.Framework.Storage;


namespace BattleCubes.Gameplay
{
    public class Dead
    {
        /// <summary>
        /// Whole seconds left; Draw prints it directly, so it shows as "5", "4" and so on.
        /// </summary>
        public double timeTillSpawn = 5;
        public int timeSinceDeath = 0;
        /// <summary>
        /// A 1x1 texture that Draw stretches over the whole viewport.
        /// </summary>
        public Texture2D bloodTexture = new Texture2D(Game1.graphics.GraphicsDevice, 1, 1, true, SurfaceFormat.Color);
        /// <summary>
        /// Opacity multiplier for the overlay; it grows 0.004 per Update call, so it takes about
        /// 250 calls to reach 1.0.
        /// </summary>
        public float fadeBlood = 0.0f;
        public int playerI = 0;
        int gameMode = 0;
        int thisWave = 0;
        /// <summary>
        /// pi must be a valid index into Game1.gamePlay.localPlayers, because Update indexes it
        /// directly.
        /// </summary>
        public void Initialize(int pi, int gm)
        {
            timeTillSpawn = 5;            
            fadeBlood = 0f;
            timeSinceDeath = 0;
            playerI = pi;
            gameMode = gm;           

        }

        public void Draw(SpriteBatch spriteBatch, GraphicsDevice gd)
        {
            spriteBatch.Begin();

            // Sets the single texel each frame, and the Color.Red * fadeBlood tint makes the
            // overlay fade in as fadeBlood grows.
            bloodTexture.SetData<Color>(new Color[] { new Color(203, 0, 0, 255) });
            spriteBatch.Draw(bloodTexture, new Rectangle(0, 0, gd.Viewport.Width, gd.Viewport.Height), Color.Red * fadeBlood);

            // Centred horizontally as half the viewport width minus half the text width; for
            // example, an 800-wide viewport and 200-wide text give x = 300.
            spriteBatch.DrawString(Game1.Font1,"You are dead!", new Vector2((gd.Viewport.Width/2) - (Game1.Font1.MeasureString("You are dead!").X/2), (gd.Viewport.Height /2) - 100), Color.Black);
            // Modes below 3 count down; other modes wait for the wave to change.
            if (gameMode < 3)
            {
                spriteBatch.DrawString(Game1.Font1, "Respawning In ...", new Vector2((gd.Viewport.Width / 2) - (Game1.Font1.MeasureString("Respawning In ...").X / 2), (gd.Viewport.Height / 2) - 50), Color.Black);
                spriteBatch.DrawString(Game1.Font1, Convert.ToString(timeTillSpawn), new Vector2((gd.Viewport.Width / 2) - (Game1.Font1.MeasureString(Convert.ToString(timeTillSpawn)).X / 2), (gd.Viewport.Height / 2)), Color.Black);
            }
            else
            {
                spriteBatch.DrawString(Game1.Font1, "You will respawn at the", new Vector2((gd.Viewport.Width / 2) - (Game1.Font1.MeasureString("You will respawn at the").X / 2), (gd.Viewport.Height / 2) - 50), Color.Black);
                spriteBatch.DrawString(Game1.Font1, "beginning of the next wave", new Vector2((gd.Viewport.Width / 2) - (Game1.Font1.MeasureString("beginning of the next wave").X / 2), (gd.Viewport.Height / 2)), Color.Black);
            }
            spriteBatch.End();
        }

        public void Update(GameTime gameTime)
        {
            timeSinceDeath += gameTime.ElapsedGameTime.Milliseconds;
            fadeBlood += 0.004f;

            if (timeTillSpawn <= 0)
            {
                Game1.gamePlay.localPlayers[playerI].playerState = LocalPlayer.PlayerState.Alive;
                Game1.gamePlay.localPlayers[playerI].health = 100;

                Vector3[] spawn;
                // Element 0 of the returned array is used as the position and element 1 as the
                // rotation.
                spawn = Gameplay.spawns.SpawnPlayer(Game1.netCode.networkSession.SessionProperties[(int)NetworkCode.SessionProperty.GameMode].Value);
                Game1.gamePlay.localPlayers[playerI].cameraPosition = spawn[0];
                Game1.gamePlay.localPlayers[playerI].cameraRotation = spawn[1];
                Game1.gamePlay.localPlayers[playerI].upwards += 10;
                Mouse.SetPosition((int)Game1.centerScreen.X, (int)Game1.centerScreen.Y);
                Game1.gamePlay.localPlayers[playerI].selectedWeapon = 0;

                // Stops rumble on both stored pads, whichever player died.
                GamePad.SetVibration(Controller.playerOne, 0.0f, 0.0f);
                GamePad.SetVibration(Controller.playerTwo, 0.0f, 0.0f);

                Game1.gamePlay.localPlayers[playerI].fov = MathHelper.ToRadians(60.0f);
            }

            // The counter resets to 0 rather than subtracting 1000, so any time beyond a full
            // second is dropped; starting at 5, it reaches 0 after about five seconds, and the
            // next Update respawns.
            if (timeSinceDeath >= 1000 && gameMode < 3)
            {
                timeTillSpawn--;
                timeSinceDeath = 0;
            }
            else
            {
                // Reached whenever the one-second test fails, including in modes below 3. The
                // first pass records the current wave, and any later change to
                // SpawnBots.waveNumber zeroes timeTillSpawn so the next Update respawns.
                if (thisWave == 0)
                    thisWave = SpawnBots.waveNumber;
                if (thisWave != SpawnBots.waveNumber)
                    timeTillSpawn = 0;

            }
        }     
        
    }
}
