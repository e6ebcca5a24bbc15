/*
 * Holds the player's firearms and routes each frame's work to whichever one is selected. There is
 * at most one assault rifle and one handgun, because each add method only creates a weapon when
 * its list is empty. Weapon slots are numbered 0 for the knife, 1 for the rifle and 2 for the
 * handgun, and getSwitchWeapon, Update, Draw and DrawHUD all use that numbering. Picking up a
 * weapon that is already held sets its GiveAmmo instead of adding a second copy. Update, Draw and
 * DrawHUD do nothing for the knife, or for a slot whose weapon is not held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BattleCubes.Gameplay.Weapons;
namespace BattleCubes.Gameplay
{
    public class Inventory
    {
        /// <summary>
        /// In practice each list holds zero or one weapon, and index 0 is the only element the
        /// other methods read.
        /// </summary>
        List<AssaultRifle> assaultRifles = new List<AssaultRifle>();
        List<Handgun> handguns = new List<Handgun>();

        public void Initialize()
        {
        }

        public void Clear()
        {
            // Clearing both lists leaves only the knife, so getSwitchWeapon returns 0 for every
            // input until a weapon is added again.
            assaultRifles.Clear();
            handguns.Clear();
        }

        /// <summary>
        /// playerI indexes Game1.gamePlay.localPlayers, and it is passed with playerIndex to the
        /// new rifle's Initialize.
        /// </summary>
        public void addAssaultRifle(int playerI, PlayerIndex playerIndex)
        {
            if (assaultRifles.Count > 0)
            {
                // Game mode 1, which Settings.GetGameMode names FFA, sets 100; every other mode
                // sets 1000.
                if (Game1.gamePlay.localPlayers[playerI].gameMode == 1)
                    assaultRifles[0].GiveAmmo = 100;
                else
                    assaultRifles[0].GiveAmmo = 1000;
            }
            else
            {
                AssaultRifle r = new AssaultRifle();
                r.Initialize(playerI, playerIndex);
                assaultRifles.Add(r);
            }
        }

        public void addHandgun(int playerI, PlayerIndex playerIndex)
        {
            // A held handgun gets GiveAmmo set to 50 whatever the game mode.
            if (handguns.Count > 0)
            {
                handguns[0].GiveAmmo = 50;
            }
            else
            {
                Handgun h = new Handgun();
                h.Initialize(playerI, playerIndex);
                handguns.Add(h);
            }
        }

        /// <summary>
        /// Returns the next slot to select. Going up cycles 0, 1, 2 and going down cycles 0, 2, 1,
        /// skipping any weapon not held. For example, with only a handgun held, up from 0 gives 2
        /// and up from 2 gives 0. Any selectedWeapon outside 0 to 2 gives 0.
        /// </summary>
        public int getSwitchWeapon(int selectedWeapon, bool up)
        {
            if (selectedWeapon == 0)
            {
                //knife
                if (up)
                {
                    if (assaultRifles.Count > 0)
                        return 1;
                    else if (handguns.Count > 0)
                        return 2;
                    else
                        return 0;
                }
                else
                {
                    if (handguns.Count > 0)
                        return 2;
                    else if (assaultRifles.Count > 0)
                        return 1;
                    else
                        return 0;
                }
            }
            else if (selectedWeapon == 1)
            {
                //ar
                if (up)
                {
                    if (handguns.Count > 0)
                        return 2;
                    else
                        return 0;
                }
                else
                {
                    return 0;
                }
            }
            else if (selectedWeapon == 2)
            {
                //h
                if (up)
                {
                    return 0;
                }
                else
                {
                    if (assaultRifles.Count > 0)
                        return 1;
                    else
                        return 0;
                }
            }
            else return 0;
        }
        /// <summary>
        /// Only the selected weapon is updated, and isWalking is passed through to it.
        /// </summary>
        public void Update(GameTime gameTime, int selectedItem, bool isWalking)
        {
            switch (selectedItem)
            {
                case 0:
                    //KNIFE
                    break;
                case 1:
                    //Assault Rifle
                    if (assaultRifles.Count < 1)
                        return;

                    assaultRifles[0].Update(gameTime, isWalking);
                    break;
                case 2:
                    //Handgun
                    if (handguns.Count < 1)
                        return;

                    handguns[0].Update(gameTime, isWalking);
                    break;
                default:
                    break;
                
            }
        }

        /// <summary>
        /// Draws only the selected weapon, passing it the projection values and the effect name.
        /// </summary>
        public void Draw(Vector3 cameraPosition, Vector3 cameraRotation, Vector3 cameraLookat,
                            float aspectRatio, float fov, float nearDistance, float farDistance, int selectedItem, string effectName)
        {

            switch (selectedItem)
            {
                case 0:
                    //KNIFE
                    break;
                case 1:
                    //Assault Rifle
                    if (assaultRifles.Count < 1)
                        return;

                    assaultRifles[0].Draw(aspectRatio, fov, nearDistance, farDistance, effectName);

                    break;
                case 2:
                    //Handgun
                    if (handguns.Count < 1)
                        return;

                    handguns[0].Draw(aspectRatio, fov, nearDistance, farDistance, effectName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws the selected weapon's HUD with the caller's SpriteBatch and graphics device.
        /// </summary>
        public void DrawHUD(SpriteBatch spriteBatch, int selectedItem, GraphicsDevice gd)
        {
            switch (selectedItem)
            {
                case 0:
                    //KNIFE
                    break;
                case 1:
                    //Assault Rifle
                    if (assaultRifles.Count < 1)
                        return;

                    assaultRifles[0].DrawHUD(spriteBatch, gd);

                    break;
                case 2:
                    //Handgun
                    if (handguns.Count < 1)
                        return;

                    handguns[0].DrawHUD(spriteBatch, gd);
                    break;
                default:
                    break;
            }
        }


    }
}
