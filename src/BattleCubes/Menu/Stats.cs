/*
 * Shows one player's kill and death totals and lets them cycle through hats on a slowly spinning
 * preview model. Update reads the keyboard and the given gamepad. B or Escape saves and leaves. A
 * or Enter advances the hat index with wraparound. Up and down move the highlight through the menu
 * list. Draw renders the preview twice, a normal/depth pass and a toon pass, into render targets
 * shared on Game1. ApplyPostprocess then composites the scene through an edge-detect shader, and
 * text is drawn over it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BattleCubes.Settings;

namespace BattleCubes.Menu
{
    class Stats
    {
        string[] items;
        int selectedItem = 0;
        /// <summary>
        /// Edge latch: a press counts only after A and Enter have both been seen released, so
        /// holding A advances exactly one hat.
        /// </summary>
        bool canGo = false;
        PlayerIndex playerIndex;
        PlayerStats playerStats;
        /// <summary>
        /// Frame counter that throttles menu navigation; a move needs a value above 30 and resets
        /// it to 0.
        /// </summary>
        int timeSinceMove = 0;

        Player player;
        float nearDistance = 0.1f;
        float farDistance = 10000.0f;
        float fov = MathHelper.ToRadians(60.0f);

        public Stats(PlayerStats ps, PlayerIndex pi)
        {
            playerIndex = pi;
            playerStats = ps;

            Settings.Settings.CheckPriv();
            // In trial mode, a stored hat index at or beyond TotalHats is reset to 0. For example,
            // TotalHats 3 and Hat 5 becomes 0.
            if (Guide.IsTrialMode)
            {
                if (playerStats.Hat >= Settings.Settings.TotalHats)
                {
                    playerStats.Hat = 0;
                }
            }
            player = new Player();
            // The camera in Draw sits at the origin looking down +Z, so this places the preview
            // ahead and to one side.
            player.playerPos = new Vector3(-5, 0, 15);
            player.playerRot = new Vector3(0, 0, 0);
            player.Hat = playerStats.Hat;

            items = new string[1];
            items[0] = "Hat - "+playerStats.Hat.ToString();
        }

        public void Update(GameTime gameTime)
        {
            KeyboardState keyState = Keyboard.GetState();
            GamePadState gamePad = GamePad.GetState(playerIndex);

            if (gamePad.Buttons.B == ButtonState.Pressed || keyState.IsKeyDown(Keys.Escape))
            {
                // Runs on every frame that B or Escape is down. The stats are saved before both
                // players' stats are reloaded.
                playerStats.Save();
                Game1.mainMenu.topMenu = "";
                Game1.playerOneStats.ReloadStats();
                Game1.playerTwoStats.ReloadStats();
            }
            else
            {
                // Spins the preview 0.01 radians per update, about 628 updates for a full turn.
                player.playerRot.Y += 0.01f;
                // Caps the counter so it cannot grow without bound. Resetting it to 40 keeps it
                // above the 30 threshold, so navigation stays ready.
                if (timeSinceMove > 500)
                    timeSinceMove = 40;
                timeSinceMove++;

                if ((gamePad.Buttons.A == ButtonState.Released && keyState.IsKeyUp(Keys.Enter)))
                    canGo = true;
                if ((gamePad.Buttons.A == ButtonState.Pressed || keyState.IsKeyDown(Keys.Enter)) && canGo == true) 
                {
                    canGo = false;
                    if (selectedItem == 0)
                    {
                        // Wraps around. With TotalHats 3, hat 2 goes to 0 and any lower index goes
                        // up by one.
                        if (playerStats.Hat == Settings.Settings.TotalHats-1)
                        {
                            playerStats.Hat = 0;
                        }
                        else
                            playerStats.Hat += 1;

                        items[0] = "Hat - " + playerStats.Hat.ToString();
                        player.Hat = playerStats.Hat;
                    }
                }

                // When no arrow key is held and the stick is centred, the counter is set to 50 so
                // the next press moves at once. Holding a direction repeats the move about every
                // 31 frames.
                if (keyState.IsKeyUp(Keys.Up) && keyState.IsKeyUp(Keys.Down) && gamePad.ThumbSticks.Left.Y < 0.1f && gamePad.ThumbSticks.Left.Y > -0.1f)
                    timeSinceMove = 50;

                // With a single item, items.Count() - 1 is 0, so down always takes the wrap branch
                // and selectedItem stays 0. Up behaves the same way.
                if ((keyState.IsKeyDown(Keys.Down) || gamePad.ThumbSticks.Left.Y < -0.1f) && selectedItem < items.Count() - 1 && timeSinceMove > 30)
                {
                    selectedItem++;
                    timeSinceMove = 0;
                }
                else if ((keyState.IsKeyDown(Keys.Down) || gamePad.ThumbSticks.Left.Y < -0.1f) && selectedItem == items.Count() - 1 && timeSinceMove > 30)
                {
                    selectedItem = 0;
                    timeSinceMove = 0;
                }

                if ((keyState.IsKeyDown(Keys.Up) || gamePad.ThumbSticks.Left.Y > 0.1f) && selectedItem > 0 && timeSinceMove > 30)
                {
                    selectedItem--;
                    timeSinceMove = 0;
                }
                else if ((keyState.IsKeyDown(Keys.Up) || gamePad.ThumbSticks.Left.Y > 0.1f) && selectedItem == 0 && timeSinceMove > 30)
                {
                    selectedItem = items.Count() - 1;
                    timeSinceMove = 0;
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int viewWidth, int viewHeight, GraphicsDevice gd, SpriteFont Font1)
        {
            // Zero rotations give the identity matrix, so the look-at direction works out to
            // (0,0,1).
            Matrix rotX = Matrix.CreateRotationX(0);
            Matrix rotY = Matrix.CreateRotationY(0);
            Matrix rotMatrix = rotX * rotY;

            // First, find the direction vector that will be transformed by the matrix.
            Vector3 transformedReference;

            transformedReference = Vector3.Transform(new Vector3(0, 0, 1), rotMatrix);

            // Then, create the lookat vector 
            Vector3 cameraLookat = Vector3.Zero + transformedReference;

            // Finish up by creating the cameraProjection matrix
            Matrix proj = Matrix.CreatePerspectiveFieldOfView(fov, Game1.aspectRatio, nearDistance, farDistance);

            gd.SetRenderTarget(Game1.normalDepthRenderTarget);
            gd.Clear(Color.Black);

            // The NormalDepth pass goes into normalDepthRenderTarget, which the edge-detect shader
            // reads as NormalDepthTexture.
            player.Draw(Game1.playerModel, Vector3.Zero, Vector3.Zero, cameraLookat, Game1.aspectRatio, 0.0f, 0.0f, 0.0f, new Player(), "NormalDepth", proj);

            gd.SetRenderTarget(Game1.sceneRenderTarget);
            gd.Clear(Color.Black);

            player.Draw(Game1.playerModel, Vector3.Zero, Vector3.Zero, cameraLookat, Game1.aspectRatio, 0.0f, 0.0f, 0.0f, new Player(), "Toon", proj);
            // Unbinding returns drawing to the back buffer, and sceneRenderTarget can then be
            // sampled as a texture.
            gd.SetRenderTarget(null);
            // play is 0 here, so the composite covers the view from (0,0).
            ApplyPostprocess(spriteBatch, viewWidth, viewHeight, gd, 0, 0,0);
            // Additive blending lays the background image and the text over the composited scene.
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.Default, null);
            spriteBatch.Draw(Game1.mainMenuBG, new Vector2((gd.Viewport.Width / 2) - (Game1.mainMenuBG.Width / 2), 0), Color.White);
            spriteBatch.DrawString(Font1, "Press B to go back", new Vector2(100, 120), Color.DarkGray);
            spriteBatch.DrawString(Font1, "Total Kills = " + playerStats.Kills, new Vector2(viewWidth - 450, 120), Color.DarkGray);
            spriteBatch.DrawString(Font1, "Total Deaths = " + playerStats.Deaths, new Vector2(viewWidth - 450, 180), Color.DarkGray);
            if (Guide.IsTrialMode)
            {
                spriteBatch.DrawString(Font1, "In Trial Mode you only have access to 3 hats!", new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString("In Trial Mode you only have access to 3 hats!").Length() / 2), gd.Viewport.Height - 200), Color.DarkGray);
                spriteBatch.DrawString(Font1, "Upgrade now for all hats!", new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString("Upgrade now for all hats!").Length() / 2), gd.Viewport.Height - 150), Color.DarkGray);
            }
            int position = 200;
            // Items are listed from y = 200 downward in 50-pixel steps; the selected item is drawn
            // green.
            for (int i = 0; i < items.Count(); i++)
            {
                Color toUse = Color.DarkGray;
                if (i == selectedItem)
                    toUse = Color.DarkGreen;
                spriteBatch.DrawString(Font1, items[i], new Vector2(100, position), toUse);

                position += 50;
            }
            spriteBatch.End();

            // Restores default depth testing and opaque blending for the 3D drawing that follows.
            gd.DepthStencilState = DepthStencilState.Default;
            gd.BlendState = BlendState.Opaque;
        }

        public void ApplyPostprocess(SpriteBatch spriteBatch, float viewWidth, float viewHeight, GraphicsDevice gd, int viewX, int viewY,int play)
        {
            // When play is 1, the draw rectangle shifts left by half the view width. For example,
            // a width of 1280 gives viewX -640.
            if (play == 1)
                viewX = (int)((viewWidth / 2) * -1);
            Effect effect = Game1.postprocessEffect;
            EffectParameterCollection parameters = effect.Parameters;
            string technique;

            // Set postprocessing shader variables.
            Vector2 ScreenResolution = new Vector2(viewWidth, viewHeight);
            Texture2D NormalDepthTexture = Game1.normalDepthRenderTarget;

            #region Set variables

            parameters["EdgeWidth"].SetValue(Game1.Settings.EdgeWidth);
            parameters["EdgeIntensity"].SetValue(Game1.Settings.EdgeIntensity);
            parameters["ScreenResolution"].SetValue(ScreenResolution);
            parameters["NormalDepthTexture"].SetValue(NormalDepthTexture);

            technique = "EdgeDetect";
            #endregion

            // Draw the sprite using the postprocessing shader.
            effect.CurrentTechnique = effect.Techniques[technique];

            // Opaque blending makes the shaded scene replace the back buffer's contents instead of
            // mixing with them.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);


            // The scene texture is stretched over the rectangle. The edge shader receives it as
            // the sprite texture, and the normal/depth target supplies the edge data.
            spriteBatch.Draw(Game1.sceneRenderTarget, new Rectangle(viewX, viewY, (int)viewWidth, (int)viewHeight), Color.White);

            spriteBatch.End();
        }
    }
}
