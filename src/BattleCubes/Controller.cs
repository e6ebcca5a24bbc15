/*
 * Holds two static gamepad indices, read as the first and second local players' controllers by
 * gameplay and respawn code.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace BattleCubes
{
    public class Controller
    {
        public static PlayerIndex playerOne;
        public static PlayerIndex playerTwo;
    }
}
