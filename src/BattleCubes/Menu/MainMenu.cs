/*
 * Runs the title screen and main menu as a per-frame state machine that the game's loop drives by
 * calling Update and then Draw, after Initialize has filled the option lists. Update reads the
 * keyboard and player one's pad, then walks the stages in order: the press-Start screen that picks
 * player one, the optional join of a second local player, and the Join, Host, Settings, Stats and
 * Credits sections. Those sections hand off to the shared stats, lobby and network objects on
 * Game1. Draw reads the same fields (current list, selection, fade values, prompt flags) to render
 * whichever stage Update left active. Input edges are detected with release flags, so one held
 * button never fires twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace BattleCubes.Menu
{
    /// <summary>
    /// Keeps all menu state in instance fields, because Update and Draw communicate only through
    /// them from one frame to the next.
    /// </summary>
    public class MainMenu
    {
        #region Menu Declarations

        /// <summary>
        /// The list currently on screen. It is set to one of the four arrays below, not a copy, so
        /// rewriting an entry of menuObjects_Settings changes the visible label at once.
        /// </summary>
        private String[] menuObjects;
        private String[] menuObjects_Main;
        private String[] menuObjects_Join;
        private String[] menuObjects_Host;
        private String[] menuObjects_Settings;

        //At top menu, this is empty, once user enters another section, it is changed to the current var.
        public String topMenu;

        //If the user has initiated the menu.
        public bool menuStart = false;

        /// <summary>
        /// Each section's flag turns true only after Enter and A have been released inside that
        /// section. The press that opened a section therefore cannot also activate its first item
        /// in the same or a following frame.
        /// </summary>
        private bool menuStart_Main = false;
        private bool menuStart_Join = false;
        private bool menuStart_Host = false;
        private bool menuStart_Settings = false;
        private bool menuStart_Stats = false;

        /// <summary>
        /// Index into menuObjects. Navigation wraps it within 0..Count-1, and leaving a section
        /// sets it to that section's position in the main list.
        /// </summary>
        private int selectedMenuObject = 0;

        /// <summary>
        /// Alpha used by Draw for the item being drawn: it takes logoFade for the selected item and
        /// is put back to 255 after each item.
        /// </summary>
        private float selectedText = 255;

        /// <summary>
        /// Read once per Update and shared by every keyboard test in it.
        /// </summary>
        private KeyboardState keyState;
        /// <summary>
        /// Holds player one's pad only. The player-selection loops read every pad into locals of
        /// the same name, so this field is what the navigation and selection code tests.
        /// </summary>
        private GamePadState gamePad;

        /// <summary>
        /// Frame counter used as a repeat delay for up/down movement. A move needs a value above 30
        /// and resets it to 0, so a held direction steps once every 31 frames.
        /// </summary>
        private double timeSinceMove = 0;

        /// <summary>
        /// Pulsing alpha (about 95 to 240) shared by the "Press Start" text and the selected menu
        /// item. wasNorm says whether it is currently falling.
        /// </summary>
        private float logoFade = 0;
        private bool wasNorm = false;

        #endregion Menu Declarations

        /// <summary>
        /// Set from outside this class. While true and Enter or A is still held, Update stops after
        /// the idle checks, so the press that caused the pause cannot select a menu item.
        /// </summary>
        public bool justPaused = false;

        /// <summary>
        /// Created fresh each time the Character entry is chosen. While topMenu is "Stats", both
        /// Update and Draw hand over to it.
        /// </summary>
        private Stats stats;

        /// <summary>
        /// Initializes the menu.
        /// </summary>
        public void Initialize()
        {
            //Set options for main menu.
            menuObjects_Main = new String[6];
            // The order of these six entries is the order of the selectedMenuObject checks in
            // Update: 0 Join, 1 Host, 2 Settings, 3 Character (opens Stats), 4 Credits, 5 Quit.
            menuObjects_Main[0] = "Join";
            menuObjects_Main[1] = "Host";
            menuObjects_Main[2] = "Settings";
            menuObjects_Main[3] = "Character";
            menuObjects_Main[4] = "Credits";
            menuObjects_Main[5] = "Quit";

            //Set options for join menu.
            menuObjects_Join = new String[3];
            menuObjects_Join[0] = "Search Xbox Live";
            menuObjects_Join[1] = "Search System Link";
            menuObjects_Join[2] = "Back";

            //Set options for host menu.
            menuObjects_Host = new String[3];
            menuObjects_Host[0] = "Host Xbox Live";
            menuObjects_Host[1] = "Host System Link";
            menuObjects_Host[2] = "Back";

            //Set options for Settings menu.
            menuObjects_Settings = new String[3];
            // These first two labels are placeholders. Entering Settings rewrites them with the
            // current value from playerOneStats.
            menuObjects_Settings[0] = "Inverted Y-Axis";
            menuObjects_Settings[1] = "Look Sensitivity";
            menuObjects_Settings[2] = "Back";
        }

        /// <summary>
        /// Whether a second player is being asked how to sign in.
        /// </summary>
        private bool typeOfPlayer = false;

        /// <summary>
        /// Lets me know whether or not P2 is online.
        /// </summary>
        public bool playerTwoOnline = false;

        /// <summary>
        /// Updates the game menu.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            //Update up KBoard and gamepad states.
            keyState = Keyboard.GetState();
            // Controller.playerOne is the pad chosen on the Start screen. Before a player has
            // started, this reads whichever index it last held.
            gamePad = GamePad.GetState(Controller.playerOne);

            #region Update Intro Flair

            // Intro animation runs before the Guide check so it keeps playing while a system
            // dialog is open. Scale falls from 3 to 1 and alpha rises from 0 to 1, each over about
            // 200 frames.
            if (mainLogoScale > 1) mainLogoScale -= 0.01f;
            if (mainLogoAlpha < 1) mainLogoAlpha += 0.005f;

            #endregion Update Intro Flair

            // While the platform guide or a message box is showing, every menu input is ignored
            // for that frame.
            if (Guide.IsVisible) return;

            // In trial mode the banner scale bounces between 1.0 and 1.5 in steps of 0.02,
            // reversing through trialScaleFlip at each bound.
            if (Guide.IsTrialMode)
            {
                //Update Trial Mode Flair //
                if (trialScale < 1.5f && !trialScaleFlip) trialScale += 0.02f;
                else if (trialScale >= 1.5f) trialScaleFlip = true;

                if (trialScale > 1.0f && trialScaleFlip) trialScale -= 0.02f;
                else if (trialScale <= 1.0f) trialScaleFlip = false;

                // The purchase shortcut only works after a player has started, because it needs
                // Controller.playerOne's signed-in gamer to test privileges.
                if (menuStart)
                    if (gamePad.Buttons.Y == ButtonState.Pressed)
                    {
                        // Gamers allowed to buy content go straight to the marketplace; any other
                        // gamer gets a one-button notice instead.
                        if (Gamer.SignedInGamers[Controller.playerOne].Privileges.AllowPurchaseContent)
                            Guide.ShowMarketplace(Controller.playerOne);
                        else
                        {
                            List<string> lstButtons = new List<string>();
                            lstButtons.Add("Okay");

                            string strMessage = "You can only purchase the game using an Xbox Live account!";

                            Guide.BeginShowMessageBox("Notice", strMessage,
                                lstButtons, 0, MessageBoxIcon.Alert, null, null);
                        }
                    }
            }

            // While credits show, B or Escape is the only input handled, and it just hides them.
            // The main list and selection stay as they were.
            if (credits)
            {
                if (gamePad.Buttons.B == ButtonState.Pressed || keyState.IsKeyDown(Keys.Escape))
                {
                    credits = false;
                }
            }
            else if (topMenu == "Stats")
            {
                // The Stats screen takes all input. None of the menu handling below runs while
                // topMenu is "Stats".
                stats.Update(gameTime);
            }
            else
            {
                //If a player can presss the B or ESC buttons for special cases.
                if(keyState.IsKeyUp(Keys.Escape) && gamePad.IsButtonUp(Buttons.B))
                {
                    // canBack is re-armed only when both back keys are up. Each back action then
                    // clears it, so holding B cannot back out through two levels.
                    canBack = true;
                }
                if(keyState.IsKeyUp(Keys.Enter) && gamePad.IsButtonUp(Buttons.A))
                {
                    // Releasing both confirm inputs ends the justPaused hold on the very frame the
                    // check below would otherwise block.
                    justPaused = false;
                }

                //If the program has just been paused, do not allow updates until enter or a are released.
                if (justPaused) return;

                // A second signed-in gamer only counts as player two once a different pad index
                // has been assigned to Controller.playerTwo.
                if (Gamer.SignedInGamers.Count > 1)
                {
                    if (Controller.playerOne != Controller.playerTwo)
                    {
                        // Player two's stats load once, the first time a distinct second signed-in
                        // gamer is seen; with no second player they load again for the next one.
                        if (!updatedP2Stats)
                        {
                            Game1.playerTwoStats.Init(Gamer.SignedInGamers[Controller.playerTwo]);
                            updatedP2Stats = true;
                        }
                    }
                    else updatedP2Stats = false;
                }

                // Caps the counter so it cannot grow without bound. Resetting to 40 keeps it above
                // the movement threshold of 30, so the next press still moves at once.
                if (timeSinceMove > 500) timeSinceMove = 40;
                timeSinceMove++;

                //Update logo scaling/color.
                if (logoFade < 255 && !wasNorm) logoFade += 5;
                // Fade trace: rising by 5 from 235 gives 240, then 245. Passing 240 sets wasNorm
                // and the same frame subtracts 5 back to 240. It then falls by 5 each frame until
                // 95, where wasNorm clears and it rises again.
                if (logoFade > 240) wasNorm = true;
                if (logoFade > 0 && wasNorm) logoFade-= 5;
                if (logoFade < 100) wasNorm = false;


                #region Gamer Selection

                //If the user just started the game
                if (!menuStart)
                {
                    //Gamepad interaction
                    GamePadState gamePad = new GamePadState();
                    // On the Start screen any of the four pads can claim player one. playerTwo is
                    // set to the same index, which the rest of the code reads as "no second
                    // player".
                    for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                    {
                        gamePad = GamePad.GetState(index);
                        if (gamePad.Buttons.Start == ButtonState.Pressed)
                        {
                            Controller.playerOne = index;
                            Controller.playerTwo = index;

                            // With no profile on that pad, the sign-in pane opens and the frame
                            // ends. The player must press Start again after signing in.
                            if (Gamer.SignedInGamers[index] == null)
                            {
                                Guide.ShowSignIn(1, false);
                                return;
                            }

                            SignedInGamer gamer = Gamer.SignedInGamers[index];
                            // Player one's stats load before the menu opens, so Settings and Stats
                            // find values ready.
                            Game1.playerOneStats.Init(gamer);
                            menuStart = true;
                            menuObjects = menuObjects_Main;
                            topMenu = "";
                            timeSinceMove = 0;
                        }
                    }
                }
                else
                {
                    //Gamepad interaction
                    GamePadState gamePad = new GamePadState();
                    // Every pad is polled each frame so another controller can join or leave as
                    // player two while the menu is open.
                    for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                    {
                        gamePad = GamePad.GetState(index);
                        // Only pads other than player one's are offered the join flow, and only
                        // while no second player is active.
                        if (index != Controller.playerOne && !playerTwoOnline)
                        {
                            if (gamePad.Buttons.Start == ButtonState.Pressed)
                            {
                                // A pad that already has a signed-in profile joins right away,
                                // ending the frame so the same Start press does nothing else.
                                if (Gamer.SignedInGamers[index] != null) // They are signed in as a gamer!
                                {
                                    playerTwoOnline = true;
                                    Controller.playerTwo = index;
                                    return;
                                }

                                // While the sign-in choice prompt is already up, further Start
                                // presses are ignored.
                                if (typeOfPlayer)
                                {
                                    return;
                                }

                                // An unsigned pad that presses Start raises the prompt Draw shows,
                                // offering X, Y or B on the next presses.
                                typeOfPlayer = true;
                            }
                            else if (gamePad.Buttons.X == ButtonState.Pressed && typeOfPlayer)
                            {
                                // X and Y both close the prompt and open the sign-in pane. X
                                // passes false and Y passes true as the second argument.
                                typeOfPlayer = false;
                                Guide.ShowSignIn(1, false);
                            }
                            else if (gamePad.Buttons.Y == ButtonState.Pressed && typeOfPlayer)
                            {
                                typeOfPlayer = false;
                                Guide.ShowSignIn(1, true);
                            }
                            else if (gamePad.Buttons.B == ButtonState.Pressed && typeOfPlayer)
                            {
                                typeOfPlayer = false;
                            }
                        }

                        // Player two leaves with Back. Pointing playerTwo back at playerOne
                        // restores the single-player state and reopens the join flow.
                        if (playerTwoOnline && index == Controller.playerTwo)
                        {
                            if(gamePad.Buttons.Back == ButtonState.Pressed)
                            {
                                playerTwoOnline = false;
                                Controller.playerTwo = Controller.playerOne;
                            }
                        }
                    }
                }

                //Keyboard interaction
                if (keyState.IsKeyDown(Keys.Enter) && !menuStart)
                {
                    // The keyboard path always uses the first controller slot. It needs that slot
                    // signed in, otherwise it opens sign-in and waits like the pad path.
                    if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                    {
                        Guide.ShowSignIn(1, false);
                        return;
                    }

                    // Same start-up as the pad path but with the first controller slot, and stats
                    // are initialized after the menu state is set rather than before.
                    Controller.playerOne = Controller.playerTwo = PlayerIndex.One;
                    menuStart = true;
                    menuObjects = menuObjects_Main;
                    topMenu = "";
                    timeSinceMove = 0;

                    SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
                    Game1.playerOneStats.Init(gamer);
                }

                #endregion Gamer Selection

                #region Menu Interaction

                // Arms the flag of the section now shown once confirm is released. Leaving a
                // section clears its flag, so it must be re-armed each time it is entered.
                if (keyState.IsKeyUp(Keys.Enter) && gamePad.IsButtonUp(Buttons.A) && menuStart && topMenu == "" && !menuStart_Main) menuStart_Main = true;
                if (keyState.IsKeyUp(Keys.Enter) && gamePad.IsButtonUp(Buttons.A) && topMenu == "Join" && !menuStart_Join) menuStart_Join = true;
                if (keyState.IsKeyUp(Keys.Enter) && gamePad.IsButtonUp(Buttons.A) && topMenu == "Host" && !menuStart_Host) menuStart_Host = true;
                if (keyState.IsKeyUp(Keys.Enter) && gamePad.IsButtonUp(Buttons.A) && topMenu == "Settings" && !menuStart_Settings) menuStart_Settings = true;
                if (keyState.IsKeyUp(Keys.Enter) && gamePad.IsButtonUp(Buttons.A) && topMenu == "Stats" && !menuStart_Stats) menuStart_Stats = true;

                // topMenu is null until a player starts, so none of the section branches below
                // match before then.
                if (menuStart)
                {
                    //Idle Protection
                    if (keyState.IsKeyUp(Keys.Down) && keyState.IsKeyUp(Keys.Up) && gamePad.ThumbSticks.Left.Y < .1f && gamePad.ThumbSticks.Left.Y > -.1f && gamePad.DPad.Down == ButtonState.Released && gamePad.DPad.Up == ButtonState.Released) timeSinceMove = 50;

                    // Down below the last entry wraps to the top; up from the top wraps to the
                    // last. For the six-entry main list, index 5 down becomes 0 and index 0 up
                    // becomes 5.
                    if ((keyState.IsKeyDown(Keys.Down) || gamePad.ThumbSticks.Left.Y < -.1f || gamePad.DPad.Down == ButtonState.Pressed) && selectedMenuObject < menuObjects.Count() - 1 && timeSinceMove > 30)
                    {
                        selectedMenuObject += 1;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    }
                    else if ((keyState.IsKeyDown(Keys.Down) || gamePad.ThumbSticks.Left.Y < -.1f || gamePad.DPad.Down == ButtonState.Pressed) && selectedMenuObject == menuObjects.Count() - 1 && timeSinceMove > 30)
                    {
                        selectedMenuObject = 0;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    }
                    else if ((keyState.IsKeyDown(Keys.Up) || gamePad.ThumbSticks.Left.Y > .1f || gamePad.DPad.Up == ButtonState.Pressed) && selectedMenuObject > 0 && timeSinceMove > 30)
                    {
                        selectedMenuObject -= 1;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    }
                    else if ((keyState.IsKeyDown(Keys.Up) || gamePad.ThumbSticks.Left.Y > .1f || gamePad.DPad.Up == ButtonState.Pressed) && selectedMenuObject == 0 && timeSinceMove > 30)
                    {
                        selectedMenuObject = menuObjects.Count() - 1;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    }

                    ///////////// Handles all of the OK ('Enter') functions ///////////
                    if (topMenu == "" && menuStart_Main)
                    {
                        // Each entry is tested in its own if, not else-if. The Join and Host
                        // entries reset the selection to 0, but their section flags are not armed
                        // yet, so later tests in this frame cannot trigger a second section.
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 0)
                        {
                            menuObjects = menuObjects_Join;
                            topMenu = "Join";
                            timeSinceMove = 0;
                            selectedMenuObject = 0;
                            menuStart_Main = false;

                            Game1.menuItemSelect.Play();
                        }
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 1)
                        {
                            menuObjects = menuObjects_Host;
                            topMenu = "Host";
                            timeSinceMove = 0;
                            selectedMenuObject = 0;
                            menuStart_Main = false;

                            Game1.menuItemSelect.Play();
                        }
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 2)
                        {
                            // Settings takes a reference to its array. The label rewrites below
                            // therefore update what Draw shows without reassigning menuObjects.
                            menuObjects = menuObjects_Settings;
                            topMenu = "Settings";
                            selectedMenuObject = 0;
                            menuStart_Main = false;

                            if(Game1.playerOneStats.Inverted) menuObjects_Settings[0] = "Inverted Y-Axis : Yes";
                            else menuObjects_Settings[0] = "Inverted Y-Axis : No";

                            menuObjects_Settings[1] = "Look Sensitivity : " + Game1.playerOneStats.Sensitivity.ToString();

                            Game1.menuItemSelect.Play();
                        }
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 3)
                        {
                            // Stats gets player one's stats object and pad index, and from the
                            // next frame owns Update and Draw.
                            topMenu = "Stats";
                            menuStart_Main = false;
                            stats = new Stats(Game1.playerOneStats, Controller.playerOne);

                            Game1.menuItemSelect.Play();
                        }
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 4)
                        {
                            credits = true;
                            Game1.menuItemSelect.Play();
                        }
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 5)
                        {
                            // Quit only raises a flag on Game1; the menu keeps running for the
                            // rest of this frame.
                            Game1.ExitGame = true;
                            Game1.menuItemSelect.Play();
                        }

                    }
                    /////////////////   Settings ////////////////////
                    else if(topMenu == "Settings" && menuStart_Settings)
                    {
                        ////////// Inverted Toggle ////////
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 0 && canSelectItem)
                        {
                            // Toggles the setting and its label together, so the text always
                            // matches the stored value.
                            if (Game1.playerOneStats.Inverted)
                            {
                                menuObjects_Settings[0] = "Inverted Y-Axis : No";
                                Game1.playerOneStats.Inverted = false;
                            }
                            else
                            {
                                menuObjects_Settings[0] = "Inverted Y-Axis : Yes";
                                Game1.playerOneStats.Inverted = true;
                            }

                            // canSelectItem blocks repeats until confirm is released, so holding A
                            // toggles only once instead of every frame.
                            canSelectItem = false;
                            Game1.menuItemSelect.Play();
                        }

                        //////// Sensitivity Interaction ///////
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 1 && canSelectItem)
                        {
                            // Steps by 0.1 and wraps: 0.5 becomes 0.6, and a value that goes past
                            // 2 becomes 0.1. Rounding to one decimal keeps float drift out of the
                            // stored value and the label.
                            Game1.playerOneStats.Sensitivity = Game1.playerOneStats.Sensitivity + .1f;
                            if (Game1.playerOneStats.Sensitivity > 2) Game1.playerOneStats.Sensitivity = .1f;

                            Game1.playerOneStats.Sensitivity = (float)Math.Round(Game1.playerOneStats.Sensitivity, 1);
                            menuObjects_Settings[1] = "Look Sensitivity : " + Game1.playerOneStats.Sensitivity.ToString();

                            canSelectItem = false;
                            Game1.menuItemSelect.Play();
                        }

                        //////// Back To Main Menu //////
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 2)
                        {
                            // Both ways out of Settings save player one's stats before returning,
                            // so changes made here persist.
                            Game1.playerOneStats.Save();
                            menuObjects = menuObjects_Main;
                            topMenu = "";
                            timeSinceMove = 0;
                            // Returning to the main list puts the cursor back on Settings, index
                            // 2, rather than at the top.
                            selectedMenuObject = 2;
                            menuStart_Join = menuStart_Settings = false;

                            Game1.menuItemSelect.Play();
                            return;
                        }

                        // Re-arms the toggles only after both confirm inputs are up. It sits after
                        // the item checks so the frame that fired one cannot re-arm it.
                        if (keyState.IsKeyUp(Keys.Enter) && gamePad.Buttons.A == ButtonState.Released) canSelectItem = true;

                        // canBack is cleared here so the same B press cannot also act on the main
                        // list after returning.
                        if ((keyState.IsKeyDown(Keys.Escape) || gamePad.Buttons.B == ButtonState.Pressed) && canBack) // back(with B)
                        {
                            Game1.playerOneStats.Save();
                            menuObjects = menuObjects_Main;
                            topMenu = "";
                            timeSinceMove = 0;
                            selectedMenuObject = 2;
                            menuStart_Join = menuStart_Settings = false;

                            Game1.menuItemSelect.Play();
                            canBack = false;
                        }
                    }
                    ////////////// Join ///////////
                    else if (topMenu == "Join" && menuStart_Join)
                    {
                        //Back
                        if ((keyState.IsKeyDown(Keys.Escape) || gamePad.Buttons.B == ButtonState.Pressed) && canBack) // back(with B)
                        {
                            // The early return stops any item in this section from also firing on
                            // the frame the player backs out.
                            canBack = false;
                            menuObjects = menuObjects_Main;
                            topMenu = "";
                            timeSinceMove = 0;
                            selectedMenuObject = 0;
                            menuStart_Join = false;
                            Game1.menuItemSelect.Play();
                            return;
                        }
                        // The Back entry returns to Join's main-list position, 0, the same as
                        // pressing B.
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 2)
                        {
                            menuObjects = menuObjects_Main;
                            topMenu = "";
                            timeSinceMove = 0;
                            selectedMenuObject = 0;
                            menuStart_Join = false;
                            Game1.menuItemSelect.Play();
                            return;
                        }

                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 1)
                        {
                            // System Link needs only a signed-in local profile that is not a
                            // guest. It opens the lobby in search mode (last argument false),
                            // unlike Host.
                            if (Gamer.SignedInGamers.Count > 0)
                            {
                                if (Gamer.SignedInGamers[Controller.playerOne].IsGuest)
                                {
                                    List<string> lstButtons = new List<string>();
                                    lstButtons.Add("Okay");

                                    string strMessage = "Please initiate a game search from a non-guest account! Thank you!";

                                    Guide.BeginShowMessageBox("Notice", strMessage,
                                        lstButtons, 0, MessageBoxIcon.Alert, null, null);
                                    return;
                                }

                                Game1.lobbyMenu.Initialize(true, "Search System Link", false);
                                Game1.gametype = Game1.GameType.Lobby;
                            }
                            else
                            {
                                // With nobody signed in, the sign-in pane opens, unless a guide
                                // screen is already showing.
                                if (!Guide.IsVisible) Guide.ShowSignIn(1, false);
                            }

                            Game1.menuItemSelect.Play();
                        }
                        else if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 0)
                        {
                            Game1.menuItemSelect.Play();
                            // Live search checks, in order: player one signed in to Live,
                            // online-session privilege for both players, and player one not a
                            // guest. The first failure shows a notice and stops.
                            if (Gamer.SignedInGamers.Count > 0)
                            {
                                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                                {
                                    if (!Gamer.SignedInGamers[Controller.playerOne].IsSignedInToLive)
                                    {
                                        if (!Guide.IsVisible)
                                        {
                                            List<string> lstButtons = new List<string>();
                                            lstButtons.Add("Okay");

                                            string strMessage = "You must be signed into Xbox Live in order to search for an Xbox Live match.";

                                            Guide.BeginShowMessageBox("Notice", strMessage,
                                                lstButtons, 0, MessageBoxIcon.Alert, null, null);
                                        }
                                        return;
                                    }

                                    // With no second player, playerTwo equals playerOne, so the
                                    // same gamer is checked twice. With two players, either
                                    // lacking the privilege blocks the search.
                                    if (!Gamer.SignedInGamers[Controller.playerOne].Privileges.AllowOnlineSessions || !Gamer.SignedInGamers[Controller.playerTwo].Privileges.AllowOnlineSessions)
                                    {
                                        List<string> lstButtons = new List<string>();
                                        lstButtons.Add("Okay");

                                        string strMessage = "You must have an Xbox Live Gold membership to play on Xbox Live! \n\nYou must also purchase the full game in order to play on Xbox Live!";

                                        Guide.BeginShowMessageBox("Notice", strMessage,
                                            lstButtons, 0, MessageBoxIcon.Alert, null, null);

                                        return;
                                    }
                                }

                                if (Gamer.SignedInGamers[Controller.playerOne].IsGuest)
                                {
                                    List<string> lstButtons = new List<string>();
                                    lstButtons.Add("Okay");

                                    string strMessage = "Please initiate a game search from a non-guest account! Thank you!";

                                    Guide.BeginShowMessageBox("Notice", strMessage,
                                        lstButtons, 0, MessageBoxIcon.Alert, null, null);
                                    return;
                                }

                                // Passing the checks opens the lobby in search mode and switches
                                // the game's state away from the menu.
                                Game1.lobbyMenu.Initialize(true, "Search Xbox Live", false);
                                Game1.gametype = Game1.GameType.Lobby;
                            }
                            else
                            {
                                // For Live, the sign-in pane is opened with true as the second
                                // argument, where System Link uses false.
                                if(!Guide.IsVisible) Guide.ShowSignIn(1, true);
                            }
                        }
                    }
                    ////////////// Host ///////////
                    else if (topMenu == "Host" && menuStart_Host)
                    {
                        //Back
                        if ((keyState.IsKeyDown(Keys.Escape) || gamePad.Buttons.B == ButtonState.Pressed) && canBack) // back(with B)
                        {
                            canBack = false;
                            menuObjects = menuObjects_Main;
                            topMenu = "";
                            timeSinceMove = 0;
                            // Leaving Host puts the cursor back on Host, index 1, in the main
                            // list.
                            selectedMenuObject = 1;
                            menuStart_Host = false;
                            Game1.menuItemSelect.Play();
                            return;
                        }
                        // Unlike Join's Back entry, this path does not return, so the Host item
                        // checks below are still evaluated this frame, though their else-if chain
                        // prevents them firing.
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 2)
                        {
                            menuObjects = menuObjects_Main;
                            topMenu = "";
                            timeSinceMove = 0;
                            selectedMenuObject = 1;
                            menuStart_Host = false;
                            Game1.menuItemSelect.Play();
                        }
                        else if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 1)
                        {
                            // Hosting over System Link requires a non-guest signed-in profile
                            // before a session is created.
                            if (Gamer.SignedInGamers.Count > 0)
                            {
                                if (Gamer.SignedInGamers[Controller.playerOne].IsGuest)
                                {
                                    List<string> lstButtons = new List<string>();
                                    lstButtons.Add("Okay");

                                    string strMessage = "Please initiate a game search from a non-guest account! Thank you!";

                                    Guide.BeginShowMessageBox("Notice", strMessage,
                                        lstButtons, 0, MessageBoxIcon.Alert, null, null);
                                    return;
                                }

                                // The System Link session is created before the lobby opens as
                                // host; without one the lobby does not open.
                                Game1.netCode.CreateSessionSystemLink();
                                if (Game1.netCode.networkSession == null) return;
                                Game1.lobbyMenu.Initialize(true, "Host System Link", true);
                                Game1.gametype = Game1.GameType.Lobby;
                            }
                            else
                            {
                                if (!Guide.IsVisible) Guide.ShowSignIn(1, false);
                            }

                            Game1.menuItemSelect.Play();
                        }
                        else if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed) && selectedMenuObject == 0)
                        {
                            // The Live hosting checks match the Live search checks above, so both
                            // paths refuse the same accounts.
                            Game1.menuItemSelect.Play();
                            if (Gamer.SignedInGamers.Count > 0)
                            {
                                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                                {
                                    if (!Gamer.SignedInGamers[Controller.playerOne].IsSignedInToLive)
                                    {
                                        if (!Guide.IsVisible)
                                        {
                                            List<string> lstButtons = new List<string>();
                                            lstButtons.Add("Okay");

                                            string strMessage = "You must be signed into Xbox Live in order to host an Xbox Live match.";

                                            Guide.BeginShowMessageBox("Notice", strMessage,
                                                lstButtons, 0, MessageBoxIcon.Alert, null, null);
                                        }
                                        return;
                                    }

                                    // As in Join, both players' online-session privileges must be
                                    // allowed; a lone player is checked against itself.
                                    if (!Gamer.SignedInGamers[Controller.playerOne].Privileges.AllowOnlineSessions || !Gamer.SignedInGamers[Controller.playerTwo].Privileges.AllowOnlineSessions)
                                    {
                                        List<string> lstButtons = new List<string>();
                                        lstButtons.Add("Okay");

                                        string strMessage = "You must have an Xbox Live Gold membership to play on Xbox Live! \n\nYou must also purchase the full game in order to play on Xbox Live!";

                                        Guide.BeginShowMessageBox("Notice", strMessage,
                                            lstButtons, 0, MessageBoxIcon.Alert, null, null);

                                        return;
                                    }
                                }

                                if (Gamer.SignedInGamers[Controller.playerOne].IsGuest)
                                {
                                    List<string> lstButtons = new List<string>();
                                    lstButtons.Add("Okay");

                                    string strMessage = "Please initiate a game search from a non-guest account! Thank you!";

                                    Guide.BeginShowMessageBox("Notice", strMessage,
                                        lstButtons, 0, MessageBoxIcon.Alert, null, null);
                                    return;
                                }

                                // The Live session is created before the lobby opens as host;
                                // without one the lobby does not open.
                                Game1.netCode.CreateSessionLIVE();
                                if (Game1.netCode.networkSession == null) return;
                                Game1.lobbyMenu.Initialize(true, "Host Xbox Live", true);
                                Game1.gametype = Game1.GameType.Lobby;
                            }
                            else
                            {
                                // Without a signed-in profile, Live hosting opens the sign-in pane
                                // with true as the second argument.
                                if (!Guide.IsVisible) Guide.ShowSignIn(1, true);
                            }
                        }
                    }
                }

                #endregion Menu Interaction
            }
        }

        /// <summary>
        /// One-shot guard for the Settings toggles, cleared when an item fires and set again once
        /// confirm is released.
        /// </summary>
        private bool canSelectItem = false;
        /// <summary>
        /// False means player two's stats still need loading for the current second player.
        /// </summary>
        private bool updatedP2Stats = false;

        #region Graphical Option Variables

        /// <summary>
        /// Intro values start large and invisible, and Update eases them to scale 1 and full
        /// opacity.
        /// </summary>
        private float mainLogoScale = 3;
        private float mainLogoAlpha = 0;

        /// <summary>
        /// trialScale stays between 1.0 and 1.5; trialScaleFlip is true while it shrinks.
        /// </summary>
        private float trialScale = 1.0f;
        private bool trialScaleFlip = false;

        /// <summary>
        /// Draw reads this to hide the logo and show the credits page; Update lets only B or Escape
        /// clear it.
        /// </summary>
        private bool credits = false;
        /// <summary>
        /// Starts false, so a back action works only after the back keys have been seen released at
        /// least once.
        /// </summary>
        private bool canBack = false;
         

        #endregion Graphical Option Variables

        /// <summary>
        /// Draws the Menu to the screen.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int viewWidth, int viewHeight, Texture2D mainLogo, GraphicsDevice gd, SpriteFont Font1)
        {
            // The screen is cleared on every path, including the Stats screen, which draws
            // everything else itself.
            gd.Clear(Color.Black);

            // The Stats screen is drawn by the stats object alone, with none of the background,
            // logo or version text below.
            if (topMenu == "Stats")
            {
                stats.Draw(gameTime, spriteBatch, viewWidth, viewHeight, gd, Font1);
            }
            else
            {
                // Back-to-front sorting with additive blending: overlapping text and the logo add
                // their colors onto the background.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.Default, null);

                // Background is centred horizontally using the device viewport width, not the
                // viewWidth passed in, and anchored at the top.
                spriteBatch.Draw(Game1.mainMenuBG, new Vector2((gd.Viewport.Width / 2) - (Game1.mainMenuBG.Width / 2), 0), Color.White);

                // The logo is drawn around its centre, so the shrinking scale from Update zooms it
                // in place. Its alpha fades in from 0.
                if (!credits) spriteBatch.Draw(mainLogo, new Vector2(viewWidth / 2, mainLogo.Height / 2 + 100), null, Color.White * mainLogoAlpha, 0, new Vector2(mainLogo.Width / 2, mainLogo.Height / 2), mainLogoScale, SpriteEffects.None, 0);

                String strRotatingText = "Press Start to Begin";
                // Before a player starts, only the pulsing prompt is shown, its alpha taken from
                // logoFade.
                if (!menuStart)
                    spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2), new Color(255, 255, 255, (int)(byte)logoFade));
                else
                {
                    // The sign-in choice prompt replaces the menu entirely. It ends the batch and
                    // returns early, so no version or trial text is drawn on that frame.
                    if(typeOfPlayer)
                    {
                        strRotatingText = "Press Y to sign in as a Guest";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2), new Color(255, 255, 255, 255));

                        strRotatingText = "Press X to sign in as a local/seperate profile";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 + 50), new Color(255, 255, 255, 255));

                        strRotatingText = "Press B to go back";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 + 100), new Color(255, 255, 255, 255));
                        // Each early return must end the batch itself, because the shared End at
                        // the bottom is skipped.
                        spriteBatch.End();
                        return;
                    }
                    else if (credits)
                    {
                        // Credits lines are centred and spaced by fixed offsets from the screen
                        // middle, from −300 to +300. Headings are aqua and names white.
                        strRotatingText = "-- A Game By Sample Games --";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 - 300), Color.Aqua);

                        strRotatingText = "www.samplegames.example";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 - 250), new Color(255, 255, 255, 255));

                        strRotatingText = "-- Programmer & Game Designer --";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 - 150), Color.Aqua);

                        strRotatingText = "Alex Doe";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 - 100), new Color(255, 255, 255, 255));

                        strRotatingText = "-- Box Art & Graphic Design --";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2), Color.Aqua);

                        strRotatingText = "Sam Roe";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 + 50), new Color(255, 255, 255, 255));

                        strRotatingText = "-- Title Music --";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 + 150), Color.Aqua);

                        strRotatingText = "Jamie Poe";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 + 200), new Color(255, 255, 255, 255));

                        strRotatingText = "Press B to go back";
                        spriteBatch.DrawString(Font1, strRotatingText, new Vector2(viewWidth / 2 - Font1.MeasureString(strRotatingText).X / 2, viewHeight / 2 - Font1.MeasureString(strRotatingText).Y / 2 + 300), new Color(255, 255, 255, 255));
                        spriteBatch.End();
                        return;
                    }

                    // Entries are centred horizontally and stacked 50 pixels apart downward from
                    // the vertical centre.
                    int heightModulator = 0;
                    for (int i = 0; i < menuObjects.Count(); i++)
                    {
                        int red = 0;

                        // The selected entry gets red 0, which tints it cyan, and the pulsing
                        // alpha. Every other entry is white and opaque.
                        if (i == selectedMenuObject)
                        {
                            red = 0;
                            selectedText = logoFade;
                        }
                        else red = 255;

                        spriteBatch.DrawString(Font1, menuObjects[i], new Vector2(viewWidth / 2 - Font1.MeasureString(menuObjects[i]).X / 2, viewHeight / 2 - Font1.MeasureString(menuObjects[i]).Y / 2 + heightModulator), new Color(red, 255, 255, (byte)selectedText));
                        heightModulator += 50;
                        // Reset so the next entry is opaque unless it is the selected one.
                        selectedText = 255;
                    }


                    // Player one's gamertag is shown once anyone is signed in. The second line
                    // shows player two's tag when a distinct second player exists, or a join hint
                    // otherwise.
                    if (Gamer.SignedInGamers.Count > 0)
                    {
                        spriteBatch.DrawString(Font1, Gamer.SignedInGamers[Controller.playerOne].Gamertag, new Vector2(100, 200), Color.White);

                        if (Controller.playerTwo != Controller.playerOne)
                        {
                            if (Gamer.SignedInGamers.Count > 1)
                                spriteBatch.DrawString(Font1, Gamer.SignedInGamers[Controller.playerTwo].Gamertag, new Vector2(100, 250), Color.White);
                        }
                        else
                            spriteBatch.DrawString(Font1, "P2 - Start To Join", new Vector2(100, 250), Color.White);
                    }
                }

                // The version line is drawn on every non-Stats screen except the two early-return
                // pages.
                spriteBatch.DrawString(Font1, "Version " + Game1.versionNum, new Vector2(100, 100), Color.White);

                if (Guide.IsTrialMode)
                {
                    strRotatingText = "! TRIAL MODE !";
                    // The trial banner is rotated 45 degrees near the top-right and scaled by the
                    // pulsing trialScale from Update. The unlock hint appears only once a player
                    // has started, matching when Y is handled.
                    spriteBatch.DrawString(Font1, strRotatingText, new Vector2(gd.Viewport.Width - 200, 200), Color.White, MathHelper.ToRadians(45), new Vector2(Font1.MeasureString(strRotatingText).Length() / 2, 15), trialScale, SpriteEffects.None, 0);
                    strRotatingText = "Press Y Unlock Full Version!";
                    if (menuStart) spriteBatch.DrawString(Font1, strRotatingText, new Vector2(gd.Viewport.Width / 2 - (Font1.MeasureString(strRotatingText).Length() / 2), 100), Color.White);
                }

                spriteBatch.End();


            }
        }
    }
}
