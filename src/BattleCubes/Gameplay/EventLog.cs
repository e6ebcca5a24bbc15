/*
 * Keeps a short rolling list of text messages and draws them right-aligned on screen. Update turns
 * frame time into whole seconds. Messages are ignored until the first six seconds have passed.
 * After that, each six seconds without a new message drop the oldest entry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BattleCubes.Gameplay
{
    public class EventLog
    {
        private List<string> eventLog = new List<string>();

        private int seconds = 0, milliseconds = 0;

        private bool running = false;

        /// <summary>
        /// Trimming before adding caps the list at six entries: at six, the oldest is removed and
        /// the new one makes six again. Adding also restarts the expiry countdown.
        /// </summary>
        public void addString(string text)
        {
            if (running)
            {
                if (eventLog.Count > 5)
                    eventLog.RemoveAt(0);

                eventLog.Add(text);
                seconds = 0;
            }
        }
        public void Clear()
        {
            eventLog.Clear();
        }

        public void Update(GameTime gameTime)
        {
            this.milliseconds += gameTime.ElapsedGameTime.Milliseconds;

            // Milliseconds past 999 are dropped rather than carried into the next second.
            if (this.milliseconds > 999)
            {
                this.seconds++;
                this.milliseconds = 0;
            }

            if (this.seconds > 5)
            {
                if (eventLog.Count > 0)
                {
                    eventLog.RemoveAt(0);
                    seconds = 0;
                }

                running = true;
            }
        }
        public void Draw(SpriteBatch spriteBatch, int viewWidth, int viewHeight, GraphicsDevice gd, SpriteFont Font1)
        {
            int y = 50;
            spriteBatch.Begin();

            foreach (string eventStr in eventLog)
            {
                spriteBatch.DrawString(Font1, eventStr, new Vector2(viewWidth - (Font1.MeasureString(eventStr).Length() + 100), y), Color.White);
                y += 50;
            }

            spriteBatch.End();

            // SpriteBatch changes device states, so these are set back for the 3D drawing that
            // follows.
            gd.DepthStencilState = DepthStencilState.Default;
            gd.BlendState = BlendState.Opaque;
        }
    }
}
