/*
 * Time-gates actions on the shared game clock: each Cooler remembers when it last fired and
 * reports true at most once per span seconds, reading Game1.pubGameTime, which must be set before
 * a Cooler is built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


namespace BattleCubes.Gameplay
{
    public class Cooler
    {
        private double last;
        public double span;

        public Cooler(double Span)
        {
            span = Span;
            last = Game1.pubGameTime.TotalGameTime.TotalSeconds;
        }

        /// <summary>
        /// Example: span 0.5, last 10.0; at 10.3 this gives false, at 10.6 it gives true and
        /// restarts the wait from 10.6.
        /// </summary>
        public bool Check
        {
            get
            {
                double now = Game1.pubGameTime.TotalGameTime.TotalSeconds;
                double elapsed = now - last;

                if (elapsed >= span)
                {
                    last = now;
                    return true;
                }
                else
                    return false;
            }
        }

        public bool CheckStep
        {
            get
            {
                double now = Game1.pubGameTime.TotalGameTime.TotalSeconds;
                double elapsed = now - last;

                if (elapsed >= span)
                {
                    // Adding the elapsed time to last lands it on now.
                    last += elapsed;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
