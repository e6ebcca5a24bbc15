/*
 * Runs the network lobby screen: it searches for sessions, lets the player pick one to join, waits
 * in the joined session until every gamer is ready, then hands over to gameplay. Initialize resets
 * the screen state. Update then branches on whether Game1.netCode.networkSession exists. Without a
 * session it runs a blocking NetworkSession.Find for the chosen mode, lets the player scroll the
 * results and joins through HandleAvailableSessionsInput. With a session it routes to
 * HandleLobbyInput while the session is in the Lobby state, and builds a new Gameplay once the
 * session is Playing. Draw reads the same fields (inLobby, availSess, nonFound, cantjoin and the
 * selected index) to choose between the searching, results, failure and lobby views, and input is
 * edge-triggered through boolean latches that rearm only after the keys and buttons are released.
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
using BattleCubes.Gameplay;
using BattleCubes.Settings;
namespace BattleCubes.Menu
{
    public class Lobby
    {
        /// <summary>
        /// Host flag handed in by Initialize; the lobby input and drawing test the network gamer's
        /// IsHost rather than this field.
        /// </summary>
        private bool isHost = false;
        /// <summary>
        /// Screen label chosen by the caller. Update compares it with the exact strings "Search
        /// System Link" and "Search Xbox Live" to pick the session type to search, and Draw prints
        /// it and checks it for "Live".
        /// </summary>
        private string mode="";
        /// <summary>
        /// Selects the joined-lobby view in Draw; Initialize sets it, and it is turned on after a
        /// successful join.
        /// </summary>
        public bool inLobby = false;
        /// <summary>
        /// Latch for player one's ready toggle. It is armed only while Enter and Start are both up
        /// and cleared after each toggle, so one press flips IsReady once.
        /// </summary>
        private bool canReady = false;
        /// <summary>
        /// The same latch for player two's Start button.
        /// </summary>
        private bool canReady2 = false;
        /// <summary>
        /// True once a search returned nothing or a join threw. While availSess is empty it stops
        /// further searches and keeps the failure text on screen until B or Escape.
        /// </summary>
        private bool nonFound = false;
        private bool canJoin = false;
        /// <summary>
        /// Latch for host game-mode changes, armed only while Left and Right are released on both
        /// the keyboard and the D-Pad.
        /// </summary>
        private bool canChangeMode = false;
        /// <summary>
        /// Mode number cycled within 1..3 and written to the session's GameMode property;
        /// Initialize forces 2 in trial mode.
        /// </summary>
        private int gameMode = 1;

        /// <summary>
        /// Counts selection passes since the last move; a held direction moves again once the count
        /// exceeds 30.
        /// </summary>
        private double timeSinceMove = 0;
        /// <summary>
        /// Index into availSess of the highlighted session; it wraps at both ends of the list.
        /// </summary>
        private int selectedMenuObject = 0;
        /// <summary>
        /// Alpha for the row being drawn: it is set to logoFade for the selected row and put back
        /// to 255 after each row.
        /// </summary>
        private float selectedText = 255;

        /// <summary>
        /// Input snapshots taken in Update and reused by HandleLobbyInput in the same pass; gamePad
        /// is only ever read from player one's pad.
        /// </summary>
        private KeyboardState keyState;
        private GamePadState gamePad;

        /// <summary>
        /// Local copy of the sessions from the last Find, indexed by selectedMenuObject. While it
        /// is empty and nonFound is false, Update runs a new search.
        /// </summary>
        private List<AvailableNetworkSession> availSess = new List<AvailableNetworkSession>();
        /// <summary>
        /// Local gamers passed to NetworkSession.Find: player one, plus player two when a separate
        /// controller is assigned.
        /// </summary>
        private List<SignedInGamer> playableGamers = new List<SignedInGamer>();

        /// <summary>
        /// Set when NetworkSession.Join throws, so the failure view reads "Unable to connect to
        /// session." instead of "No matches found!"; only Initialize clears it.
        /// </summary>
        private bool cantjoin = false;

        private Color playerColor = Color.White;

        /// <summary>
        /// wasNorm and logoFade drive the pulse on the selected session row in Draw.
        /// </summary>
        bool wasNorm = false;
        int logoFade = 0;

        /// <summary>
        /// Raised to 2 in Initialize when player one and player two use different controllers.
        /// </summary>
        int maxGamers = 1;

        int player1Index = 5;
        int player2Index = 5;

        /// <summary>
        /// Resets the search state and input latches so that the next Update without a session
        /// starts fresh. availSess, gameMode, timeSinceMove and canChangeMode are not reset here;
        /// the back and join paths clear availSess, and a leftover list would be shown in place of
        /// a new search.
        /// </summary>
        public void Initialize(bool host, string lobbyMode, bool lobby)
        {
            isHost = host;
            mode = lobbyMode;

            inLobby = lobby;
            canReady = false;
            canReady2 = false;
            nonFound = false;
            canJoin = false;

            selectedMenuObject = 0;
            cantjoin = false;

            // maxGamers is only raised here and nowhere lowered, so it stays 2 on later calls even
            // if both players end up on the same controller.
            if (Controller.playerOne != Controller.playerTwo)
                maxGamers = 2;

            // Trial mode pins the mode to 2, and the host cannot change it later because the
            // mode-change path shows a notice instead.
            if (Guide.IsTrialMode)
                gameMode = 2;
        }
        /// <summary>
        /// Runs one pass of the screen's input. It first lets another pad seat a second local
        /// player, then, for each signed-in gamer, runs either the lobby input or the
        /// search-and-select flow.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            keyState = Keyboard.GetState();
            gamePad = GamePad.GetState(Controller.playerOne);
            // Vibration on both player pads is zeroed on every pass, so no rumble persists while
            // this screen runs.
            GamePad.SetVibration(Controller.playerOne, 0, 0);
            GamePad.SetVibration(Controller.playerTwo, 0, 0);
            GamePadState tempPad = new GamePadState();
            // Scans all four pads; player one's own pad is skipped by the check below.
            for (PlayerIndex pN = PlayerIndex.One; pN <= PlayerIndex.Four; pN++)
            {
                tempPad = GamePad.GetState(pN);
                // Any pad other than player one that presses Start is offered a seat as the second
                // local player. This only happens while no second player has joined online yet,
                // and once there is a session to seat them in.
                if (pN != Controller.playerOne && Game1.mainMenu.playerTwoOnline == false && Game1.netCode.networkSession != null)
                {
                    if (tempPad.Buttons.Start == ButtonState.Pressed)
                    {
                        if (Gamer.SignedInGamers[pN] != null)
                        {
                            // A gamer without online privileges is refused for a player-match
                            // session, and no one is added while join-in-progress is off. Both
                            // returns end the whole Update pass, not only this pad's turn.
                            if (!Gamer.SignedInGamers[pN].Privileges.AllowOnlineSessions && Game1.netCode.networkSession.SessionType == NetworkSessionType.PlayerMatch)
                                return;
                            else if (!Game1.netCode.networkSession.AllowJoinInProgress)
                                return;
                            else
                            {
                                // Setting playerTwoOnline closes this block for later passes, so
                                // the gamer is added only once. Controller.playerTwo is repointed
                                // to this pad so that the player-two ready logic in
                                // HandleLobbyInput reads it.
                                Game1.mainMenu.playerTwoOnline = true;

                                Controller.playerTwo = pN;

                                Game1.netCode.networkSession.AddLocalGamer(Gamer.SignedInGamers[Controller.playerTwo]);
                                return;
                            }
                        }
                        else
                        {
                            // A pad with no signed-in profile that presses Start opens the sign-in
                            // guide. The onlineOnly argument is false for system link and true
                            // otherwise. The IsVisible check stops a held Start from reopening the
                            // guide on every pass.
                            if (Guide.IsVisible)
                                return;
                            if (Game1.netCode.networkSession.SessionType == NetworkSessionType.SystemLink)
                                Guide.ShowSignIn(1, false);
                            else
                                Guide.ShowSignIn(1, true);
                        }
                    }
                }
            }
            // Everything below runs once for each signed-in gamer, so with two gamers the lobby
            // input and the selection timer are processed twice per Update. keyState is re-read
            // for that gamer's index, while gamePad stays player one's pad.
            foreach (SignedInGamer mGamer in Gamer.SignedInGamers)
            {
                Player player = mGamer.Tag as Player;
                keyState = Keyboard.GetState(mGamer.PlayerIndex);
                if (Game1.netCode.networkSession != null)
                {
                    //get the LocalNetworkGamer of player one
                    LocalNetworkGamer gamer = Game1.netCode.networkSession.LocalGamers[0];
                    // Entry 0 is used when its gamertag is player one's. Otherwise entry 1 is
                    // taken, which requires a second local gamer to be present.
                    if (gamer.Gamertag != Gamer.SignedInGamers[Controller.playerOne].Gamertag)
                    {
                        gamer = Game1.netCode.networkSession.LocalGamers[1];
                    }
                    //disable sending voice to the other gamers in the session
                    foreach (NetworkGamer player2 in Game1.netCode.networkSession.RemoteGamers)
                    {
                        gamer.EnableSendVoice(player2, false);
                    }
                    // The session state picks the branch: Lobby runs the ready, mode and invite
                    // input, and Playing builds gameplay and switches Game1.gametype to Game.
                    if (Game1.netCode.networkSession.SessionState == NetworkSessionState.Lobby)
                        HandleLobbyInput();
                    else if (Game1.netCode.networkSession.SessionState == NetworkSessionState.Playing)
                    {
                        // A new Gameplay is created on each pass that sees Playing; the host's
                        // StartGame call in HandleLobbyInput is what moves the session into that
                        // state.
                        Game1.gamePlay = new Gameplay.Gameplay();
                        Game1.gamePlay.Initialize();

                        Game1.gametype = Game1.GameType.Game;
                    }
                }
                else if (Game1.netCode.networkSession == null)
                {
                    if (Gamer.SignedInGamers.Count != 0)
                    {
                        // Selection moves only while a result list is shown. The first press after
                        // a release moves at once, because the idle reset sets the counter to 50.
                        // Holding a direction repeats every 31 passes, because a move sets the
                        // counter to 0 and it must climb past 30 again.
                        if (availSess.Count > 0 && nonFound == false) //we have available sessions to join
                        {
                            // Caps the counter when input stays held without moving or being
                            // released; 40 is still above the 30 threshold, so the next move is
                            // not delayed.
                            if (timeSinceMove > 500)
                                timeSinceMove = 40;

                            timeSinceMove++;

                            // Idle means both arrow keys are up, D-Pad Up and Down are released,
                            // and the stick's Y is inside the ±0.1 dead zone.
                            if ((keyState.IsKeyUp(Keys.Up) && keyState.IsKeyUp(Keys.Down) && gamePad.ThumbSticks.Left.Y < 0.1f && gamePad.DPad.Down == ButtonState.Released && gamePad.DPad.Up == ButtonState.Released) && (gamePad.ThumbSticks.Left.Y > -0.1f))
                            {
                                timeSinceMove = 50;//reset the timer
                            }

                            // Movement reads the arrow keys and the left stick. Example with 3
                            // sessions: Down at index 1 goes to 2, Down at 2 wraps to 0, and Up at
                            // 0 wraps to 2.
                            if ((keyState.IsKeyDown(Keys.Down) || gamePad.ThumbSticks.Left.Y < -0.1f) && selectedMenuObject < availSess.Count - 1 && timeSinceMove > 30)
                            {
                                selectedMenuObject += 1;
                                timeSinceMove = 0;
                                Game1.menuItemChange.Play();
                            }
                            else if ((keyState.IsKeyDown(Keys.Down) || gamePad.ThumbSticks.Left.Y < -0.1f) && selectedMenuObject == availSess.Count - 1 && timeSinceMove > 30)
                            {
                                selectedMenuObject = 0;
                                timeSinceMove = 0;
                                Game1.menuItemChange.Play();
                            }
                            else if ((keyState.IsKeyDown(Keys.Up) || gamePad.ThumbSticks.Left.Y > 0.1f) && selectedMenuObject > 0 && timeSinceMove > 30)
                            {
                                selectedMenuObject -= 1;
                                timeSinceMove = 0;
                                Game1.menuItemChange.Play();
                            }
                            else if ((keyState.IsKeyDown(Keys.Up) || gamePad.ThumbSticks.Left.Y > 0.1f) && selectedMenuObject == 0 && timeSinceMove > 30)
                            {
                                selectedMenuObject = availSess.Count - 1;
                                timeSinceMove = 0;
                                Game1.menuItemChange.Play();
                            }
                        }
                        // The two search branches differ only in session type, SystemLink here and
                        // PlayerMatch for Xbox Live; a mode string matching neither does nothing
                        // here.
                        if (mode == "Search System Link")
                        {
                            // A search runs only when the list is empty and no empty result is
                            // recorded. NetworkSession.Find is synchronous, so this pass blocks
                            // until it returns.
                            if (availSess.Count < 1 && nonFound == false)
                            {
                                playableGamers.Clear();
                                playableGamers.Add(Gamer.SignedInGamers[Controller.playerOne]);
                                if (Controller.playerOne != Controller.playerTwo)
                                    playableGamers.Add(Gamer.SignedInGamers[Controller.playerTwo]);

                                nonFound = false;
                                NetworkSessionProperties searchProperties = new NetworkSessionProperties();
                                // Only sessions whose BuildNumber property equals Game1.buildNum
                                // are returned, so different builds do not see each other's games.
                                searchProperties[(int)NetworkCode.SessionProperty.BuildNumber] = Game1.buildNum;
                                Game1.netCode.availableSessions = NetworkSession.Find(NetworkSessionType.SystemLink, playableGamers, searchProperties);
                                // The results are copied into availSess because the collection
                                // held in Game1.netCode.availableSessions is disposed after a
                                // join.
                                foreach (AvailableNetworkSession session in Game1.netCode.availableSessions)
                                {
                                    availSess.Add(session);
                                }
                                // An empty result sets nonFound, which stops the search from
                                // repeating each pass and switches Draw to the failure text.
                                if (availSess.Count < 1)
                                    nonFound = true;

                            }
                            else if (nonFound && availSess.Count < 1)
                            {
                                // With nothing to join, only back is handled; clearing nonFound
                                // makes the next visit search again.
                                if (keyState.IsKeyDown(Keys.Escape) || gamePad.IsButtonDown(Buttons.B))
                                {
                                    Game1.gametype = Game1.GameType.Menu;
                                    nonFound = false;
                                }
                            }
                            else
                            {
                                // Input waits while the guide is on screen, so presses made inside
                                // it are not acted on here.
                                if (!Guide.IsVisible)
                                {
                                    // Continue is only armed once neither Enter nor A is held in
                                    // a frame, and that frame returns early. So the press that
                                    // opened this screen cannot join a session straight away.
                                    if (((keyState.IsKeyDown(Keys.Enter) || gamePad.IsButtonDown(Buttons.A))) == false && canJoin == false)
                                    {
                                        canJoin = true;
                                        return;
                                    }
                                    else if ((keyState.IsKeyDown(Keys.Enter) || gamePad.IsButtonDown(Buttons.A)) && canJoin)
                                    {
                                        HandleAvailableSessionsInput();
                                    }
                                    // Backing out empties the list and resets the flags, so
                                    // returning to this screen runs a new search.
                                    if (keyState.IsKeyDown(Keys.Escape) || gamePad.IsButtonDown(Buttons.B))
                                    {
                                        Game1.gametype = Game1.GameType.Menu;
                                        nonFound = false;
                                        availSess.Clear();
                                        canReady = false;
                                    }
                                }
                            }

                        }
                        else if (mode == "Search Xbox Live")
                        {
                            if (availSess.Count < 1 && nonFound == false)
                            {
                                playableGamers.Clear();
                                playableGamers.Add(Gamer.SignedInGamers[Controller.playerOne]);
                                if (Controller.playerOne != Controller.playerTwo)
                                    playableGamers.Add(Gamer.SignedInGamers[Controller.playerTwo]);

                                nonFound = false;
                                NetworkSessionProperties searchProperties = new NetworkSessionProperties();
                                searchProperties[(int)NetworkCode.SessionProperty.BuildNumber] = Game1.buildNum;
                                // PlayerMatch sessions are looked up over Xbox Live; the handling
                                // that follows mirrors the system link branch.
                                Game1.netCode.availableSessions = NetworkSession.Find(NetworkSessionType.PlayerMatch, playableGamers, searchProperties);
                                foreach (AvailableNetworkSession session in Game1.netCode.availableSessions)
                                {
                                    availSess.Add(session);
                                }
                                if (availSess.Count < 1)
                                    nonFound = true;
                            }
                            else if (nonFound && availSess.Count < 1)
                            {
                                if (keyState.IsKeyDown(Keys.Escape) || gamePad.IsButtonDown(Buttons.B))
                                {
                                    Game1.gametype = Game1.GameType.Menu;
                                    nonFound = false;
                                }
                            }
                            else
                            {
                                if (!Guide.IsVisible)
                                {
                                    // Continue is only armed once neither Enter nor A is held in
                                    // a frame, and that frame returns early. So the press that
                                    // opened this screen cannot join a session straight away.
                                    if (((keyState.IsKeyDown(Keys.Enter) || gamePad.IsButtonDown(Buttons.A))) == false && canJoin == false)
                                    {
                                        canJoin = true;
                                        return;
                                    }
                                    else if ((keyState.IsKeyDown(Keys.Enter) || gamePad.IsButtonDown(Buttons.A)) && canJoin)
                                    {
                                        HandleAvailableSessionsInput();
                                    }
                                    if (keyState.IsKeyDown(Keys.Escape) || gamePad.IsButtonDown(Buttons.B))
                                    {
                                        Game1.gametype = Game1.GameType.Menu;
                                        nonFound = false;
                                        availSess.Clear();
                                        canReady = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                        Guide.ShowSignIn(1, false);
                }
            }
        }
        /// <summary>
        /// Joins availSess[selectedMenuObject], so the index must point at an existing entry. On
        /// success the screen moves into the lobby view.
        /// </summary>
        public void HandleAvailableSessionsInput()
        {
            // Any exception from Join is caught. The list is emptied and nonFound and cantjoin are
            // set, so Draw shows "Unable to connect to session." and Update accepts only B or
            // Escape.
            try
            {
                Game1.netCode.networkSession = NetworkSession.Join(availSess[selectedMenuObject]);
            }
            catch
            {
                nonFound = true;
                availSess.Clear();
                cantjoin = true;
                return;
            }
            // Events are hooked straight after joining. The found-sessions collection is then
            // disposed and set to null, so it must not be read again.
            Game1.netCode.HookSessionEvents();
            Game1.netCode.availableSessions.Dispose();
            Game1.netCode.availableSessions = null;
            nonFound = false;
            availSess.Clear();
            // Disarms the ready latch so that an Enter press used to join cannot also count as
            // ready; it rearms once Enter and Start are both up.
            canReady = false;
            // inLobby switches Draw to the lobby view; Update follows the session's own state from
            // the next pass on.
            inLobby = true;
        }
        /// <summary>
        /// Handles one pass of lobby input for player one, and for player two when a separate
        /// controller is assigned. It ends with networkSession.Update, which pumps the session so
        /// that ready flags, property changes and the move to Playing are delivered.
        /// </summary>
        public void HandleLobbyInput()
        {
            //get the LocalNetworkGamer of player one
            LocalNetworkGamer gamer = Game1.netCode.networkSession.LocalGamers[0];
            if (gamer.Gamertag != Gamer.SignedInGamers[Controller.playerOne].Gamertag)
            {
                gamer = Game1.netCode.networkSession.LocalGamers[1];
            }

            // Once every gamer is ready, only the host acts: it sets join-in-progress and starts
            // the game, and other machines wait for the state change. Example: gameMode 1 leaves
            // joining open, while 2 or 3 closes it.
            if (Game1.netCode.networkSession.IsEveryoneReady)
            {
                if (Game1.netCode.networkSession.IsHost == true)
                {
                    if (gameMode > 1)
                        Game1.netCode.networkSession.AllowJoinInProgress = false;
                    else
                        Game1.netCode.networkSession.AllowJoinInProgress = true;
                    Game1.netCode.networkSession.StartGame();
                }
            }
            else
            {
                // Enter or Start with the latch armed flips player one's ready state once. The
                // latch rearms only when both are released, so holding Start does not flicker the
                // state.
                if ((keyState.IsKeyDown(Keys.Enter) || gamePad.IsButtonDown(Buttons.Start)) && canReady)
                {
                    if (gamer.IsReady == false)
                    {
                        gamer.IsReady = true;
                    }
                    else
                    {
                        gamer.IsReady = false;
                    }
                    canReady = false;
                }
                if (keyState.IsKeyUp(Keys.Enter) && gamePad.IsButtonUp(Buttons.Start))
                {
                    canReady = true;
                }
                // Leaving disposes the session and returns before the networkSession.Update call
                // at the end, which would otherwise run on a disposed session.
                if (keyState.IsKeyDown(Keys.Escape) || gamePad.IsButtonDown(Buttons.B))
                {
                    Game1.gametype = Game1.GameType.Menu;
                    nonFound = false;
                    availSess.Clear();
                    canReady = false;

                    Game1.netCode.networkSession.Dispose();
                    Game1.netCode.networkSession = null;
                    return;
                }
                if ((gamePad.Buttons.Y == ButtonState.Pressed || keyState.IsKeyDown(Keys.I)) && !Guide.IsVisible)
                {
                    if (Gamer.SignedInGamers[Controller.playerOne].IsSignedInToLive)
                        Guide.ShowGameInvite(Controller.playerOne, null);
                    else
                    {
                        List<string> lstButtons = new List<string>();
                        lstButtons.Add("Okay");

                        string message = "You must be signed into Xbox Live in order to invite players!";

                        Guide.BeginShowMessageBox("Notice", message, lstButtons, 0, MessageBoxIcon.Alert, null, null);
                    }
                }
                // Player two is handled only when a separate controller is assigned.
                if (Controller.playerOne != Controller.playerTwo)
                {
                    GamePadState gamePad2 = GamePad.GetState(Controller.playerTwo);
                    // The gamer for player two is found by gamertag. It falls back to entry 0 when
                    // only one local gamer is in the session, which is player one's.
                    LocalNetworkGamer gamer2 = Game1.netCode.networkSession.LocalGamers[0];
                    if (gamer2.Gamertag != Gamer.SignedInGamers[Controller.playerTwo].Gamertag && Game1.netCode.networkSession.LocalGamers.Count > 1)
                    {
                        gamer2 = Game1.netCode.networkSession.LocalGamers[1];
                    }
                    // Player two's ready toggle works the same way as player one's, but with its
                    // own canReady2 latch and its own pad, and only on player two's own gamer.
                    if (gamePad2.Buttons.Start == ButtonState.Pressed && canReady2 && gamer2.Gamertag == Gamer.SignedInGamers[Controller.playerTwo].Gamertag)
                    {
                        if (gamer2.IsReady == false)
                        {
                            gamer2.IsReady = true;
                        }
                        else
                        {
                            gamer2.IsReady = false;
                        }
                        canReady2 = false;
                    }
                    if (gamePad2.IsButtonUp(Buttons.Start))
                    {
                        canReady2 = true;
                    }
                }

                // Mode changes are edge-triggered through canChangeMode, and only the host's gamer
                // can make them.
                if ((keyState.IsKeyDown(Keys.Left) || keyState.IsKeyDown(Keys.Right) || gamePad.DPad.Left == ButtonState.Pressed || gamePad.DPad.Right == ButtonState.Pressed) && canChangeMode)
                {
                    if (gamer.IsHost)
                    {
                        if (Guide.IsTrialMode == false)
                        {
                            // Left steps 1→3→2→1 and Right steps 1→2→3→1. Both are tested in the
                            // same pass, so pressing both at once moves left and then right and
                            // leaves the mode unchanged, for example 1→3→1.
                            if (keyState.IsKeyDown(Keys.Left) || gamePad.DPad.Left == ButtonState.Pressed)
                            {
                                if (gameMode == 1)
                                    gameMode = 3;
                                else if (gameMode == 2)
                                    gameMode = 1;
                                else if (gameMode == 3)
                                    gameMode = 2;
                            }
                            if (keyState.IsKeyDown(Keys.Right) || gamePad.DPad.Right == ButtonState.Pressed)
                            {
                                if (gameMode == 1)
                                    gameMode = 2;
                                else if (gameMode == 2)
                                    gameMode = 3;
                                else if (gameMode == 3)
                                    gameMode = 1;
                            }
                            canChangeMode = false;
                            // Writing the session property shares the choice: the lobby view and
                            // the search result rows both read GameMode from session properties.
                            Game1.netCode.networkSession.SessionProperties[(int)NetworkCode.SessionProperty.GameMode] = gameMode;
                        }
                        else
                        {
                            // In trial mode the notice replaces the change. canChangeMode is not
                            // cleared on this path, so the IsVisible check is what stops a held
                            // direction from reopening the box on every pass.
                            if (Guide.IsVisible)
                                return;
                            List<string> labbList = new List<string>();
                            labbList.Add("Okay");

                            string message = "In Trial Mode you can only play the COOP Shooting Range. Upgrade to the full version to play competitive modes and COOP Survival!";

                            Guide.BeginShowMessageBox("Notice", message, labbList, 0, MessageBoxIcon.Alert, null, null);
                        }
                    }
                }
                // Rearms only when all four left/right inputs are released.
                if ((keyState.IsKeyUp(Keys.Left) && gamePad.DPad.Left == ButtonState.Released) && (keyState.IsKeyUp(Keys.Right) && gamePad.DPad.Right == ButtonState.Released))
                    canChangeMode = true;
            }
            // Reached on every path except the B/Escape exit, including the everyone-ready branch.
            Game1.netCode.networkSession.Update();
        }
        /// <summary>
        /// Renders either the joined lobby or the search, results or failure view, chosen first by
        /// inLobby and then by availSess and nonFound. It also advances the selection pulse, so the
        /// pulse runs at the draw rate.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int viewWidth, int viewHeight, Texture2D mainLogo, GraphicsDevice gd, SpriteFont Font1)
        {
            gd.Clear(Color.Black);
            // Additive blending adds each sprite to what is already drawn beneath it, so the text
            // brightens the background rather than covering it.
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive, SamplerState.PointWrap, DepthStencilState.Default, null);
            // The background is centred horizontally and placed at the top of the screen.
            spriteBatch.Draw(Game1.mainMenuBG, new Vector2(gd.Viewport.Width / 2 - Game1.mainMenuBG.Width / 2, 0), Color.White);

            if (inLobby)//in the lobby
            {
                // This is the same player-one lookup as in Update; the host hint and the ready
                // prompt depend on it.
                LocalNetworkGamer gamer = Game1.netCode.networkSession.LocalGamers[0];
                if (gamer.Gamertag != Gamer.SignedInGamers[Controller.playerOne].Gamertag)
                {
                    gamer = Game1.netCode.networkSession.LocalGamers[1];
                }

                string text = mode;
                spriteBatch.DrawString(Font1, text, new Vector2(100, 100), new Color(255, 255, 255, 255));
                text = "Map Selection - Default";
                spriteBatch.DrawString(Font1, text, new Vector2(100, 140), Color.White);
                // The maximum shown depends only on whether the mode label contains "Live"; it is
                // fixed text and not read from the session.
                text = "Max Players - " + ((mode.Contains("Live")) ? "16" : "31");
                spriteBatch.DrawString(Font1, text, new Vector2(100, 180), Color.White);
                // The mode name comes from the session's GameMode property, so clients show the
                // mode the host last wrote.
                text = "Mode - " + Settings.Settings.GetGameMode(Game1.netCode.networkSession.SessionProperties[(int)NetworkCode.SessionProperty.GameMode].Value);
                spriteBatch.DrawString(Font1, text, new Vector2(100, 220), Color.White);

                text = "Players in lobby";
                // The title is right-aligned 120 px in from the edge using Length(), the magnitude
                // of the measured (width, height) vector, so the offset includes the text height
                // as well as its width.
                spriteBatch.DrawString(Font1, text, new Vector2(viewWidth - (Font1.MeasureString(text).Length() + 120), 100), Color.White);
                int linez = 150;
                // Each gamer gets a row 50 px below the previous one, starting at y 150, and ready
                // gamers are drawn green. Every gamer's Tag must hold a Player, because the
                // gamertag is stored on it here.
                foreach (NetworkGamer networkGamer in Game1.netCode.networkSession.AllGamers)
                {
                    Player player = networkGamer.Tag as Player;
                    player.gamertag = networkGamer.Gamertag;
                    text = player.gamertag;
                    if (networkGamer.IsReady)
                        playerColor = Color.Green;
                    else
                        playerColor = Color.White;
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth - (Font1.MeasureString(text).Length() + 120), linez), playerColor);
                    linez += 50;
                }
                if (gamer.IsHost)
                {
                    linez = -100;
                    text = "Use D-Pad to change game mode!";
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                    linez = 0;
                }
                if (!gamer.IsReady)
                    text = "Press Start to ready up!";
                else
                    text = "Press Start to un-ready!";
                linez = 0;
                // Centring example: on a 1280x720 view, a 400x30 string lands at x 440 and y 345
                // plus the row offset.
                spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                text = "Press Y to invite players!";
                linez = 50;
                spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                text = "Press B to exit!";
                linez = 100;
                spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));

            }
            else//not in lobby
            {
                // Results view: one row per session, centred and spaced 50 px apart from the
                // vertical centre, then an extra 50 px gap before the join and back prompts.
                if (availSess.Count > 0)
                {
                    int linez = 0;
                    string text;
                    // Pulse for the selected row's alpha: it climbs by 5 per draw until it passes
                    // 240, then falls by 5 until it drops below 100, so the drawn values cycle
                    // between 95 and 240. Example: 240 becomes 245 and sets wasNorm, and the
                    // decrement in the same draw brings it back to 240.
                    if (logoFade < 255 && !wasNorm)
                        logoFade += 5;
                    if (logoFade > 240)
                        wasNorm = true;

                    if (logoFade > 0 && wasNorm == true)
                        logoFade -= 5;
                    if (logoFade < 100)
                        wasNorm = false;
                    for (int i = 0; i < availSess.Count; i++)
                    {
                        int r = 0;
                        // The selected row gets red 0 and the pulsing alpha; every other row is
                        // opaque white.
                        if (i == selectedMenuObject)
                        {
                            r = 0;
                            selectedText = logoFade;
                        }
                        else
                            r = 255;
                        // Each row shows the host's gamertag, the player count against a fixed 16,
                        // the mode name from the session's GameMode property, and the average
                        // round-trip time in milliseconds.
                        text = availSess[i].HostGamertag + "'s Game - " + Convert.ToString(availSess[i].CurrentGamerCount) + "/16 Players (" + Settings.Settings.GetGameMode(availSess[i].SessionProperties[(int)NetworkCode.SessionProperty.GameMode].Value) + ") : Ping=" + availSess[i].QualityOfService.AverageRoundtripTime.TotalMilliseconds + "ms";
                        spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(r, 255, 255, (byte)selectedText));
                        // Reset so that the next row is opaque again.
                        selectedText = 255;
                        linez += 50;
                    }
                    linez += 50;
                    text = "Press A to join";
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                    linez += 50;
                    text = "Press B to go back";
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                }
                else if (nonFound == false)
                {
                    // Shown while availSess is empty and nonFound is false, which is the state
                    // that makes Update run a search.
                    string text = "Searching for available matches ...";
                    int linez = 0;
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                    linez += 50;
                    text = "-- Hold on a sec --";
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                }
                else
                {
                    string text = "No matches found!";
                    // cantjoin replaces the message after a failed join; in both cases Update
                    // accepts only B or Escape here.
                    if (cantjoin)
                        text = "Unable to connect to session.";
                    int linez = 0;
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                    linez += 50;
                    text = "Press B to go back";
                    spriteBatch.DrawString(Font1, text, new Vector2(viewWidth / 2 - (Font1.MeasureString(text).X / 2), viewHeight / 2 - Font1.MeasureString(text).Y / 2 + linez), new Color(225, 255, 255, 255));
                }
            }
            spriteBatch.End();
        }
    }
}
