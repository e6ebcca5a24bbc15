/*
 * Each test hands its steps to the one shared game's thread through GameHost.Run, starts from the
 * title or main menu through GameHost's helpers, and drives the menus with simulated key presses
 * and timed updates. It then asserts on Game1's static state, the network session and the save
 * files under the run's data home. The game and its statics outlive each test, so every test
 * begins with a reset helper or sets the state it reads. Save files a test needs are written from
 * the test's own thread before Run, so they exist when the game reads them.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BattleCubes.Tests
{
    /// <summary>
    /// The splash, the title and the main menu's pages, driven by key presses.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void SplashFadesIntoTheMainMenu()
        {
            GameHost.Run(game =>
            {
                Game1.splashMenu = new Menu.Splash();
                Game1.gametype = Game1.GameType.Splash;
                // 200 updates of 16 ms are 3.2 seconds of game time, and the splash is still
                // showing.
                game.Step(16, 200);
                Assert.Equal(Game1.GameType.Splash, Game1.gametype);
                // 400 more updates bring the total to 9.6 seconds, by which time the splash has
                // handed over to the menu.
                game.Step(16, 400);
                Assert.Equal(Game1.GameType.Menu, Game1.gametype);
            });
        }

        [Fact]
        public void EnterOnTheTitleSignsInPlayer1AndLoadsTheirStats()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GameHost.SaveFile("Player1")));
            // The asserts below show the layout: the line after the header holds Kills (7), the
            // next Deaths (3), and the last Sensitivity (1.5).
            File.WriteAllLines(GameHost.SaveFile("Player1"), new[] { "[Stats]", "7", "3", "False", "2", "0", "0", "1.5" });
            GameHost.Run(game =>
            {
                GameHost.ResetToTitle(game);
                // A fresh PlayerStats means the values asserted below can only have come from the
                // file, not from an earlier test.
                Game1.playerOneStats = new PlayerStats();
                game.Press(Keys.Enter);

                Assert.Equal("Player1", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.True(Game1.mainMenu.menuStart);
                Assert.Equal(7, Game1.playerOneStats.Kills);
                Assert.Equal(3, Game1.playerOneStats.Deaths);
                Assert.Equal(1.5f, Game1.playerOneStats.Sensitivity);

                // An unsigned pad's Start left player one's seat on pad three: Enter seats pad
                // one, whose profile the menu shows.
                GameHost.ResetToTitle(game);
                Controller.playerOne = Controller.playerTwo = PlayerIndex.Three;
                game.Press(Keys.Enter);
                // A drawn frame follows the update, so the seats are checked after both Update and
                // Draw have run.
                game.Frame();
                Assert.Equal(PlayerIndex.One, Controller.playerOne);
                Assert.Equal(PlayerIndex.One, Controller.playerTwo);
            });
        }

        [Fact]
        public void PlayerTwoWhoLeavesAndTheNextWhoJoinsEachGetTheirOwnStats()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GameHost.SaveFile("Player2")));
            File.WriteAllLines(GameHost.SaveFile("Player2"), new[] { "[Stats]", "11", "0", "False", "0", "0", "0", "1" });
            File.WriteAllLines(GameHost.SaveFile("Player3"), new[] { "[Stats]", "22", "0", "False", "0", "0", "0", "1" });
            GameHost.Run(game =>
            {
                GameHost.MainMenu(game);
                // Profiles are signed in until three exist, so pads two and three have profiles
                // for the two saves written above.
                while (Gamer.SignedInGamers.Count < 3)
                    Guide.ShowSignIn(1, false);

                // As Start on pad two, Back on it, then Start on pad three would.
                Game1.mainMenu.playerTwoOnline = true;
                // Each seat change is followed by an update, because the menu loads the second
                // player's stats during Update.
                Controller.playerTwo = PlayerIndex.Two;
                game.Step();
                Assert.Equal(11, Game1.playerTwoStats.Kills);
                Game1.mainMenu.playerTwoOnline = false;
                // Putting player two back on player one's pad is how the code marks that there is
                // no second player.
                Controller.playerTwo = Controller.playerOne;
                game.Step();
                Game1.mainMenu.playerTwoOnline = true;
                Controller.playerTwo = PlayerIndex.Three;
                game.Step();
                Assert.Equal(22, Game1.playerTwoStats.Kills);

                // Player three signs out: back to the splash, with no player two.
                Guide.SimulateSignOut(PlayerIndex.Three);
                // No update comes between the sign-out and these asserts, so the sign-out is
                // handled inside the SimulateSignOut call itself.
                Assert.Equal(Game1.GameType.Splash, Game1.gametype);
                Assert.False(Game1.mainMenu.playerTwoOnline);
            });
        }

        [Fact]
        public void HostSystemLinkListsPlayer1AndReadyStartsTheRound()
        {
            GameHost.Run(game =>
            {
                GameHost.HostSystemLink(game);
                NetworkSession session = Game1.netCode.networkSession;

                Assert.Equal(Game1.GameType.Lobby, Game1.gametype);
                Assert.True(Game1.lobbyMenu.inLobby);
                Assert.Equal(NetworkSessionType.SystemLink, session.SessionType);
                // Assert.Single returns the one gamer, who must be the local host.
                NetworkGamer host = Assert.Single(session.AllGamers);
                Assert.Equal("Player1", host.Gamertag);
                // Every gamer's Tag carries the Player object the game built for it.
                Assert.IsType<Player>(host.Tag);

                GameHost.StartRound(game);
                Assert.Equal(NetworkSessionState.Playing, session.SessionState);
                Assert.Equal(Game1.GameType.Game, Game1.gametype);
                // Only one pad is seated, so the round holds a single local player.
                Assert.Single(Game1.gamePlay.localPlayers);
            });
        }

        [Fact]
        public void SettingsThenBackWritesTheSaveAndANewStartReadsItBack()
        {
            GameHost.Run(game =>
            {
                GameHost.MainMenu(game);
                // The starting value is read first, because an earlier test may already have
                // toggled and saved it.
                bool inverted = Game1.playerOneStats.Inverted;
                // Entry 2 opens the settings page. The Enter and the second Choose must flip
                // Inverted exactly once and leave the page, which writes the save.
                GameHost.Choose(game, 2);
                game.Press(Keys.Enter);
                GameHost.Choose(game, 2);

                Assert.Equal(!inverted, Game1.playerOneStats.Inverted);
                // Line index 3 of the save holds Inverted as bool.ToString, "True" or "False".
                Assert.Equal((!inverted).ToString(), File.ReadAllLines(GameHost.SaveFile("Player1"))[3]);
                // A new PlayerStats initialised from the same profile reads the save again, so
                // this checks the round trip.
                PlayerStats restarted = new PlayerStats();
                restarted.Init(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.Equal(!inverted, restarted.Inverted);
            });
        }

        [Fact]
        public void SearchingSystemLinkWithNoOtherHostFindsNoMatchAndBLeaves()
        {
            GameHost.Run(game =>
            {
                GameHost.MainMenu(game);
                GameHost.Choose(game, 0);
                GameHost.Choose(game, 1);

                Assert.Equal(Game1.GameType.Lobby, Game1.gametype);
                // The search stays in the Lobby game type, but it lists no sessions and joins
                // none.
                Assert.Empty(Game1.netCode.availableSessions);
                Assert.Null(Game1.netCode.networkSession);
                // Escape does the work of B.
                game.Press(Keys.Escape);
                Assert.Equal(Game1.GameType.Menu, Game1.gametype);
            });
        }

        [Fact]
        public void JoiningASystemLinkGameOfAnotherHostPlaysItsRound()
        {
            GameHost.Run(game =>
            {
                GameHost.MainMenu(game);
                // Another machine hosts the shooting range for this build.
                if (Gamer.SignedInGamers[PlayerIndex.Two] == null)
                    Guide.ShowSignIn(1, false);
                NetworkSessionProperties properties = new NetworkSessionProperties();
                // Property 0 carries this build's number, so the search accepts the session.
                // Property 1 becomes the round's gameMode, which is asserted as 2 below.
                properties[0] = Game1.buildNum;
                properties[1] = 2;
                NetworkSession other = NetworkSession.Create(NetworkSessionType.SystemLink,
                    new[] { Gamer.SignedInGamers[PlayerIndex.Two] }, 31, 2, properties);

                // Join, then Search System Link: the search finds the game and a fresh Enter
                // joins it.
                GameHost.Choose(game, 0);
                GameHost.Choose(game, 1);
                game.Press(Keys.Enter);

                NetworkSession joined = Game1.netCode.networkSession;
                Assert.True(Game1.lobbyMenu.inLobby);
                Assert.False(joined.IsHost);
                // The host is listed first, then the gamer who joined.
                Assert.Equal(new[] { "Player2", "Player1" }, joined.AllGamers.Select(g => g.Gamertag));

                other.LocalGamers[0].IsReady = true;
                game.Press(Keys.Enter);
                // The other side readies and the local Enter readies this side before the host
                // starts. The two updates that follow let the lobby build the round.
                other.StartGame();
                game.Step(16, 2);
                Assert.Equal(Game1.GameType.Game, Game1.gametype);
                Assert.Equal(2, Game1.gamePlay.localPlayers[0].gameMode);
                // The other session is disposed so that later searches in the same run do not find
                // it.
                other.Dispose();
            });
        }

        [Fact]
        public void HostingOnXboxLiveNeedsTheFullGame()
        {
            GameHost.Run(game =>
            {
                GameHost.MainMenu(game);
                GameHost.Choose(game, 1);
                // In trial mode, Host Xbox Live opens no session and the game stays in the menu.
                GameHost.Choose(game, 0);
                Assert.Null(Game1.netCode.networkSession);
                Assert.Equal(Game1.GameType.Menu, Game1.gametype);

                // The same path as the full version creates a PlayerMatch session and enters its
                // lobby.
                GameHost.MainMenu(game, false);
                GameHost.Choose(game, 1);
                GameHost.Choose(game, 0);
                Assert.Equal(NetworkSessionType.PlayerMatch, Game1.netCode.networkSession.SessionType);
                Assert.Equal(Game1.GameType.Lobby, Game1.gametype);
            });
        }
    }
}
