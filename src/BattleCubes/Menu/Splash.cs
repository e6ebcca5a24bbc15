/*
 * Plays the intro logo. The first Update starts looping menu music. Later updates fade the logo up
 * and back down while slowly enlarging it, then hand control to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BattleCubes.Menu
{
    /// <summary>
    /// Shows intro logo.
    /// </summary>
    public class Splash
    {
        private KeyboardState keyState;
        private GamePadState gamePad;

        bool logoStarted = false;
        float logoFade = 0f;
        /// <summary>
        /// This is set once the fade-in peaks, and from then on Update fades out instead of in.
        /// </summary>
        bool wasNorm = false;

        bool hasInit = false;

        float logoScale = 1f;

        bool introPlayed = false;

        public void Initialize()
        {
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(Game1.mainMenuSong);
            MediaPlayer.Volume = .5f;
            SoundEffect.MasterVolume = .5f;
            hasInit = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!hasInit)
                Initialize();

            keyState = Keyboard.GetState();
            gamePad = GamePad.GetState(Controller.playerOne);

            logoScale += .0003f;

            if (!logoStarted)
            {
                logoStarted = true;
            }

            if (logoFade <= 245f && wasNorm == false) //Wasnt Norm
            {
                // At 0.8 per update the fade first passes 244 on about update 306, reaching 244.8.
                // That same update also sets wasNorm and takes the first fade-out step.
                logoFade += 0.8f;
            }

            if (logoFade > 244f) //Is Full White
            {
                wasNorm = true;
            }

            if (logoFade > 11f && wasNorm == true) //Is FadeOut
            {
                logoFade -= 1f;
            }

            //fadeout
            if (logoFade < 11f && wasNorm == true)
            {
                // Falling 1 per update from 244.8, the fade reaches 10.8 near update 540. Clearing
                // hasInit makes the next Update restart the music.
                Game1.gametype = Game1.GameType.Menu;
                logoFade = 0;
                wasNorm = true;
                logoStarted = false;
                Game1.mainMenu.Initialize();
                hasInit = false;
            }

            // introPlayed limits this to a single play, normally when the fade-out crosses 60.
            if (logoFade < 60f && wasNorm == true && introPlayed == false)
            {
                Game1.introSound.Play();
                introPlayed = true;
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int viewWidth, int viewHeight, Texture2D logo, GraphicsDevice gd)
        {
            gd.Clear(Color.Black);

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.Default, null);
            // Additive blending over black scales brightness by alpha, which is the fade truncated
            // to a byte. By the menu switch the scale is about 1.16.
            spriteBatch.Draw(logo, new Vector2(viewWidth / 2, viewHeight / 2), null, new Color(255, 255, 255, (int)(byte)logoFade), 0f, new Vector2(logo.Width / 2, logo.Height / 2), logoScale, SpriteEffects.None, 0f);
            spriteBatch.End();
        }
    }
}
