/*
 * Runs the in-match frame for one or two local players who share the screen. Initialize stores the
 * full viewport and its left and right halves, clears the event log, and builds localPlayers from
 * Controller.playerOne. It adds Controller.playerTwo when two gamers are signed in on different
 * pads. Update advances each player, then polls all four gamepads so a second player can join by
 * pressing Start. Draw renders each view in three passes: a normal/depth target, a toon scene
 * target with skybox, and then the back buffer. With two players it splits the screen into left
 * and right halves.
 */
using System.Collections.Generic;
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
    public class Gameplay
    {
        public float fov = MathHelper.ToRadians(60.0f);
        KeyboardState keyState;
        GamePadState gamePad;

        /// <summary>
        /// Near and far clip planes used by every projection built here and passed on to each
        /// player's draw calls.
        /// </summary>
        private static float nearDistance = 0.1f;
        private static float farDistance = 10000.0f;
        Matrix projectionMatrix;
        /// <summary>
        /// Projections for half-width views, one per player, each built from that player's own fov.
        /// </summary>
        Matrix halfprojectionMatrix;
        Matrix halfprojectionMatrix2;
        /// <summary>
        /// Static, so respawn code can call Gameplay.spawns.SpawnPlayer without a Gameplay
        /// instance.
        /// </summary>
        public static Spawn spawns = new Spawn();
        Viewport defaultViewport;
        Viewport leftViewport;
        Viewport rightViewport;
        private bool guideVisible = false;
        /// <summary>
        /// Index 0 is Controller.playerOne's player and index 1 the second player; Draw and the
        /// death screen index it directly.
        /// </summary>
        public List<LocalPlayer> localPlayers = new List<LocalPlayer>();
        public bool sound_dm_played = false;
        public bool sound_321_played = false;
        public bool sound_fight_played = false;
        public bool sound_gameover_played = false;
        public bool inGameMusicPlayed = false;
        public static string mode = "";
        bool typeOfPlayer = false;

        public void Initialize()
        {
            // Stops any MediaPlayer song before the match starts.
            MediaPlayer.Stop();
            Gameplay.mode = "FFA";
            // Spawn points are set up for the game mode stored in the network session's
            // properties.
            spawns.Initialize(Game1.netCode.networkSession.SessionProperties[(int)NetworkCode.SessionProperty.GameMode].Value);

            // Assumes the device viewport covers the full screen when this runs; both halves are
            // derived from it.
            defaultViewport = Game1.graphics.GraphicsDevice.Viewport;
            leftViewport = defaultViewport;
            rightViewport = defaultViewport;

            // For a 1280-wide screen, left covers x 0 to 639 and right starts at x 640, both 640
            // wide; with an odd width such as 1281, both are 640 wide and the last column is left
            // uncovered.
            leftViewport.Width = leftViewport.Width / 2;
            rightViewport.Width = rightViewport.Width / 2;
            rightViewport.X = leftViewport.Width;

            Game1.eventLog.Clear();
            
            #region Player One Controller Check

            // Clearing first keeps a repeated Initialize from stacking players.
            localPlayers.Clear();
            localPlayers.Add(new LocalPlayer(Controller.playerOne));
            localPlayers[0].Initialize();


            // A second player is added only when exactly two gamers are signed in and
            // Controller.playerTwo already names a different pad than playerOne.
            if (SignedInGamer.SignedInGamers.Count == 2)
            {
                if (Controller.playerOne != Controller.playerTwo)
                {
                    localPlayers.Add(new LocalPlayer(Controller.playerTwo));
                    localPlayers[1].Initialize();
                }
            }
            
            #endregion
        }

        public void Update(GameTime gameTime)
        {
            #region Update Controllers
            // Players update in list order.
            if (localPlayers.Count == 1)
            {
                localPlayers[0].Update(gameTime);
            }
            else if (localPlayers.Count == 2)
            {
                localPlayers[0].Update(gameTime);
                localPlayers[1].Update(gameTime);
            }
            #endregion
            #region Adding another player test
            GamePadState newgamePad = new GamePadState();
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {                
                newgamePad = GamePad.GetState(i);

                // Skips the first player's pad, and stops offering to join once the main menu's
                // flag shows a second player is online.
                if (i != Controller.playerOne && Game1.mainMenu.playerTwoOnline == false)
                {
                    if (newgamePad.Buttons.Start == ButtonState.Pressed)
                    {
                        if (Gamer.SignedInGamers[i] != null)
                        {
                            // Each return ends the whole Update for this frame, not just the loop.
                            if (Gamer.SignedInGamers[i].Privileges.AllowOnlineSessions == false && Game1.netCode.networkSession.SessionType == NetworkSessionType.PlayerMatch)
                                return;
                            if (Game1.netCode.networkSession.AllowJoinInProgress == false)
                                return;
                            // Setting the flag before adding the player means later frames stop
                            // polling for joins.
                            Game1.mainMenu.playerTwoOnline = true;
                            Controller.playerTwo = i;
                            localPlayers.Add(new LocalPlayer(Controller.playerTwo));
                            localPlayers[1].Initialize();
                            // Registers the new gamer with the network session so it takes part as
                            // a second local gamer.
                            Game1.netCode.networkSession.AddLocalGamer(Gamer.SignedInGamers[Controller.playerTwo]);
                            return;
                        }
                        else
                        {
                            // Avoids reopening the Guide while it is already shown.
                            if (Guide.IsVisible)
                                return;
                            // Opens a one-pane sign-in; only system-link sessions allow offline
                            // profiles, and every other session type asks for online-only
                            // profiles.
                            if (Game1.netCode.networkSession.SessionType == NetworkSessionType.SystemLink)
                                Guide.ShowSignIn(1, false);
                            else
                                Guide.ShowSignIn(1, true);
                        }

                    }
                }
            }
            #endregion
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int viewWidth, int viewHeight, GraphicsDevice gd, SpriteFont Font1, Model playerModel)
        {
            // The full-screen projection uses player 0's fov and the full aspect; for example,
            // 1280x720 gives about 1.78.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(Game1.gamePlay.localPlayers[0].fov, (float)viewWidth / (float)viewHeight, nearDistance, farDistance);
            // The half-screen aspect uses leftViewport; for example, 640x720 gives about 0.89.
            halfprojectionMatrix = Matrix.CreatePerspectiveFieldOfView(Game1.gamePlay.localPlayers[0].fov, (float)leftViewport.Width / (float)leftViewport.Height, nearDistance, farDistance);       
            
            if (this.localPlayers.Count == 1)
            {
                // First pass: normals and depth into a target cleared to black.
                gd.SetRenderTarget(Game1.normalDepthRenderTarget);
                gd.Clear(Color.Black);
                DrawNormal(gameTime, spriteBatch, viewWidth, viewHeight, gd, Font1, playerModel, 0, defaultViewport, projectionMatrix);

                // Second pass: the toon-shaded scene plus skybox into the scene target.
                gd.SetRenderTarget(Game1.sceneRenderTarget);
                gd.Clear(Color.CornflowerBlue);
                DrawToon(gameTime, spriteBatch, viewWidth, viewHeight, gd, Font1, playerModel, 0, defaultViewport, projectionMatrix);
                DrawSkybox(gd, projectionMatrix, 0);

                // Back to the back buffer, where the player's own Draw runs with the full-screen
                // projection.
                gd.SetRenderTarget(null);
                localPlayers[0].Draw(gameTime, spriteBatch, viewWidth, viewHeight, gd, Font1, playerModel, nearDistance, farDistance, projectionMatrix, gd.Viewport.X, gd.Viewport.Y, 0);
            }
            else if (this.localPlayers.Count == 2)
            {                
                // Built here so the second player's view follows that player's own fov.
                halfprojectionMatrix2 = Matrix.CreatePerspectiveFieldOfView(Game1.gamePlay.localPlayers[1].fov, (float)leftViewport.Width / (float)leftViewport.Height, nearDistance, farDistance);

                gd.SetRenderTarget(Game1.normalDepthRenderTarget);
                gd.Clear(Color.Black);

                // The device viewport picks the half that receives drawing, and gd is re-read from
                // the same device.
                Game1.graphics.GraphicsDevice.Viewport = leftViewport;
                gd = Game1.graphics.GraphicsDevice;
                DrawNormal(gameTime, spriteBatch, leftViewport.Width, leftViewport.Height, gd, Font1, playerModel, 0, leftViewport, halfprojectionMatrix);
                
                gd.Viewport = rightViewport;
                // leftViewport is passed as the view rectangle even for the right half; both
                // halves share width and height, so only the X/Y passed down differ from where
                // drawing lands.
                DrawNormal(gameTime, spriteBatch, leftViewport.Width, leftViewport.Height, gd, Font1, playerModel, 1, leftViewport, halfprojectionMatrix2);

                gd.SetRenderTarget(Game1.sceneRenderTarget);
                gd.Clear(Color.CornflowerBlue);

                // Setting a render target resets the viewport to the whole target, so the half
                // viewport must be set again before each draw.
                gd.Viewport = leftViewport;
                DrawToon(gameTime, spriteBatch, leftViewport.Width, leftViewport.Height, gd, Font1, playerModel, 0, leftViewport, halfprojectionMatrix);
                DrawSkybox(gd, halfprojectionMatrix, 0);

                gd.Viewport = rightViewport;
                DrawToon(gameTime, spriteBatch, leftViewport.Width, leftViewport.Height, gd, Font1, playerModel, 1, leftViewport, halfprojectionMatrix2);
                DrawSkybox(gd, halfprojectionMatrix2, 1);

                gd.SetRenderTarget(null);

                gd.Viewport = leftViewport;
                // Width is the full screen width while height is the half view's height, matching
                // the arguments given for both players.
                localPlayers[0].Draw(gameTime, spriteBatch, defaultViewport.Width, leftViewport.Height, gd, Font1, playerModel, nearDistance, farDistance, halfprojectionMatrix, leftViewport.X, leftViewport.Y, 0);

                gd.Viewport = rightViewport;
                localPlayers[1].Draw(gameTime, spriteBatch, defaultViewport.Width, leftViewport.Height, gd, Font1, playerModel, nearDistance, farDistance, halfprojectionMatrix2, leftViewport.X, leftViewport.Y, 1);

                // Restores the full-screen viewport so drawing after this call covers the whole
                // screen.
                Game1.graphics.GraphicsDevice.Viewport = defaultViewport;
            }  
        }

        public void DrawSkybox(GraphicsDevice gd, Matrix proj, int player)
        {
            // player must be 0 or 1 and exist in localPlayers.
            localPlayers[player].DrawSkybox(gd, proj);
        }

        public void DrawNormal(GameTime gameTime, SpriteBatch spriteBatch, int viewWidth, int viewHeight, GraphicsDevice gd, SpriteFont Font1, Model playerModel, int player, Viewport vp, Matrix proj)
        {
            // The viewWidth and viewHeight parameters are ignored; size and offset come from vp.
            localPlayers[player].DrawNormal(gameTime, spriteBatch, vp.Width, vp.Height, gd, Font1, playerModel, nearDistance, farDistance, proj, vp.X, vp.Y);
        }

        public void DrawToon(GameTime gameTime, SpriteBatch spriteBatch, int viewWidth, int viewHeight, GraphicsDevice gd, SpriteFont Font1, Model playerModel, int player, Viewport vp, Matrix proj)
        {
            // As with DrawNormal, vp supplies the size and offset, and player selects whose scene
            // is drawn.
            localPlayers[player].DrawToon(gameTime, spriteBatch, vp.Width, vp.Height, gd, Font1, playerModel, nearDistance, farDistance, proj, vp.X, vp.Y);
        }
    }
}
