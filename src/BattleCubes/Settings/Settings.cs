/*
 * Static lookups for game-wide settings: the number of hats available, which depends on the trial
 * state, and the display text for each game mode number.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace BattleCubes.Settings
{
    public class Settings
    {
        /// <summary>
        /// Stays 0 until CheckPriv runs, so CheckPriv must be called before this value is read.
        /// </summary>
        public static int TotalHats = 0;

        /// <summary>
        /// Trial mode allows 4 hats and the full game allows 7.
        /// </summary>
        public static void CheckPriv()
        {
            if (Guide.IsTrialMode)
            {
                //trial mode
                TotalHats = 4;
            }
            else
            {
                TotalHats = 7;
            }
        }

        /// <summary>
        /// Modes 1 and 2 are matched exactly. Any other value, including 0 or a negative, falls
        /// through to the survival text, here and in both subtitle methods.
        /// </summary>
        public static string GetGameMode(int gameMode)
        {
            if (gameMode == 1)
                return "FFA";
            else if (gameMode == 2)
                return "CO-OP Shooting Range";
            else
                return "CO-OP Survival";
        }

        public static string GetGameModeSubTitle(int gameMode)
        {
            if (gameMode == 1)
                return "Deathmatch";
            else if (gameMode == 2)
                return "Cooperatively kill all targets as quickly as possible!";
            else
                return "Survive the onslaught";
        }

        public static string GetGameModeSubTitle2(int gameMode)
        {
            if (gameMode == 1)
                return "Kill Them All";
            else if (gameMode == 2)
                return "You're on the clock - get ready!";
            else
                return "Hold Left Bumper to run. You will need it!";
            
        }
    }
}
