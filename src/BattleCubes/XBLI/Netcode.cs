/*
 * Runs the XNA networking side of the game. It creates LIVE or system link sessions for one or two
 * local controllers, joins sessions from accepted invites, and reacts to session events by
 * updating the game state and the event log. Each gamer's Tag carries a Player object: local
 * gamers get theirs at sign-in, remote gamers get one when they join, and the join handler hands
 * local gamers back their existing Player. Whenever networkSession is replaced, HookSessionEvents
 * has to run on the new object so that its joins, leaves and game ends reach the handlers here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
namespace BattleCubes.XBLI
{
    public class NetCode
    {
        PacketReader packetReader = new PacketReader();
        PacketWriter packetWriter = new PacketWriter();

        int joinedSessions = 0;
        /// <summary>
        /// Counts local gamers for the session. The create methods raise it to 2 when two different
        /// controllers are in use, and InviteAccepted passes it to JoinInvited.
        /// </summary>
        int maxGamers = 1; //Keep 1 for solo play

        public NetworkSession networkSession;
        public AvailableNetworkSessionCollection availableSessions;
        /// <summary>
        /// The local gamers handed to NetworkSession.Create, rebuilt on every create attempt.
        /// </summary>
        List<SignedInGamer> playableGamers = new List<SignedInGamer>();

        public void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // Each signed-in gamer gets a fresh Player, which GetPlayer later finds by gamertag
            // when that gamer joins a session.
            e.Gamer.Tag = new Player();
        }

        public void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Signing out drops the game back to the splash screen and resets the main menu start
            // flag and player two, so the next start seats the players again.
            Game1.gametype = Game1.GameType.Splash;
            Game1.mainMenu.menuStart = false;
            Game1.mainMenu.playerTwoOnline = false;
        }

        public void InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            // Clean up any old networksession object we might have hanging around.

            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }

            // The game switches to the lobby before the join call, and the new session's events
            // are hooked before the lobby menu is marked active.
            Game1.gametype = Game1.GameType.Lobby;
            networkSession = NetworkSession.JoinInvited(maxGamers);
            HookSessionEvents();
            Game1.lobbyMenu.inLobby = true;
        }

        public void CreateSessionLIVE()
        {

            try
            {
                // When both players use the same controller there is a single local gamer, and
                // maxGamers keeps its current value.
                if (Controller.playerOne != Controller.playerTwo)
                    maxGamers = 2;

                playableGamers.Clear();
                // SignedInGamers is indexed by controller; if that controller has no signed-in
                // gamer the exception is caught below.
                playableGamers.Add(Gamer.SignedInGamers[Controller.playerOne]);
                if (Controller.playerOne != Controller.playerTwo)
                    playableGamers.Add(Gamer.SignedInGamers[Controller.playerTwo]);

                // An existing session makes the rest of this method a no-op, even though
                // playableGamers has already been rebuilt above.
                if (networkSession != null)
                    return;

                // With nobody signed in, the sign-in guide is shown with one pane and without
                // requiring an online profile. If the count is still zero right afterward, no
                // session is created.
                if (Gamer.SignedInGamers.Count == 0)
                    Guide.ShowSignIn(1, false);

                if (Gamer.SignedInGamers.Count == 0)
                    return;

                NetworkSessionProperties properties = new NetworkSessionProperties();

                properties[(int)NetworkCode.SessionProperty.BuildNumber] = Game1.buildNum;
                properties[1] = 1; //LIVE
                // Creates a PlayerMatch session for the local gamers, with up to 31 gamers in
                // total and 2 private slots. Host migration and join in progress let the session
                // outlive its host and take in players mid-game.
                networkSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, playableGamers, 31, 2, properties);
                networkSession.AllowHostMigration = true;
                networkSession.AllowJoinInProgress = true;
                HookSessionEvents();
            }
            catch
            {
                // The caller finds no session and stays on its menu; the player is told why.
                List<string> lstButtons = new List<string>();
                lstButtons.Add("Okay");
                Guide.BeginShowMessageBox("Notice", "Unable to create the session.", lstButtons, 0, MessageBoxIcon.Alert, null, null);
            }
        }

        /// <summary>
        /// Takes the same steps as CreateSessionLIVE but makes a SystemLink session, and property 1
        /// depends on trial mode instead of being fixed.
        /// </summary>
        public void CreateSessionSystemLink()
        {
            try
            {
                if (Controller.playerOne != Controller.playerTwo)
                    maxGamers = 2;

                playableGamers.Clear();
                playableGamers.Add(Gamer.SignedInGamers[Controller.playerOne]);
                if (Controller.playerOne != Controller.playerTwo)
                    playableGamers.Add(Gamer.SignedInGamers[Controller.playerTwo]);

                if (networkSession != null)
                    return;

                if (Gamer.SignedInGamers.Count == 0)
                    Guide.ShowSignIn(1, false);

                if (Gamer.SignedInGamers.Count == 0)
                    return;

                NetworkSessionProperties properties = new NetworkSessionProperties();

                properties[(int)NetworkCode.SessionProperty.BuildNumber] = Game1.buildNum;
                properties[1] = (Guide.IsTrialMode) ? 2 : 1; //trial or not
                networkSession = NetworkSession.Create(NetworkSessionType.SystemLink, playableGamers, 31, 2, properties);
                networkSession.AllowHostMigration = true;
                networkSession.AllowJoinInProgress = true;
                HookSessionEvents();
            }
            catch
            {
                // The caller finds no session and stays on its menu; the player is told why.
                List<string> lstButtons = new List<string>();
                lstButtons.Add("Okay");
                Guide.BeginShowMessageBox("Notice", "Unable to create the session.", lstButtons, 0, MessageBoxIcon.Alert, null, null);
            }
        }

        /// <summary>
        /// Must run once per session object, because each call adds another subscription to every
        /// event.
        /// </summary>
        public void HookSessionEvents()
        {
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
            networkSession.GameStarted += new EventHandler<GameStartedEventArgs>(networkSession_GameStarted);
            networkSession.GameEnded += new EventHandler<GameEndedEventArgs>(networkSession_GameEnded);
            networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(networkSession_SessionEnded);
        }

        void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            
        }

        void networkSession_GameStarted(object sender, GameStartedEventArgs e)
        {
            
        }

        void networkSession_GameEnded(object sender, GameEndedEventArgs e)
        {
            // Ending a game returns everyone to the lobby while the session itself stays open.
            Game1.gametype = Game1.GameType.Lobby;
        }

        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Only remote gamers are announced; local gamers leave without a log entry.
            if (!e.Gamer.IsLocal)
            {
                Game1.eventLog.addString(e.Gamer.Gamertag + " left the game");
            }
        }

        void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                // Remote gamers get a new Player. If their profile or picture cannot be read, the
                // empty catch leaves gamerPicture null.
                Player p = new Player();

                Texture2D gPicture = null;
                try
                {
                    GamerProfile myProfile = e.Gamer.GetProfile();

                    using (Stream picture = myProfile.GetGamerPicture())
                        gPicture = Texture2D.FromStream(Game1.graphics.GraphicsDevice, picture);
                }
                catch
                { }
                p.gamerPicture = gPicture;

                e.Gamer.Tag = p;
                Game1.eventLog.addString(e.Gamer.Gamertag + " joined the game");
            }
            else
            {
                // Local gamers reuse the Player created at sign-in, so their state carries into
                // the session.
                e.Gamer.Tag = GetPlayer(e.Gamer.Gamertag);
            }
        }

        /// <summary>
        /// Finds the signed-in gamer with this gamertag and returns its Tag cast to Player, which
        /// is null if the Tag holds something else. With no match, a new Player is returned.
        /// </summary>
        private Player GetPlayer(string gamertag)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.Gamertag == gamertag)
                {
                    return gamer.Tag as Player;
                }
            }
            return new Player();
        }
    }
}
