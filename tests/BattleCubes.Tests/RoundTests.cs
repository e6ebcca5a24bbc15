/*
 * Drives whole rounds of the game through the test host and checks the shared static state in
 * Game1 and SpawnBots afterwards. Most tests host a System Link session, start a round through
 * StartedRound, then feed held or pressed keys and stepped time through TestGame. They check the
 * first LocalPlayer, the menus and the session state. Walk gives a fixed movement yardstick: nine
 * steps forward from the origin move the player three units along z. Because Game1 keeps its state
 * in statics, each test reads its players from Game1.gamePlay only after the round has been
 * started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleCubes.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BattleCubes.Tests
{
    /// <summary>
    /// Rounds hosted over System Link and played through LocalPlayer.
    /// </summary>
    public class RoundTests
    {
        /// <summary>
        /// Hosts and starts a round, full version or trial, and plays through the countdown.
        /// </summary>
        static LocalPlayer StartedRound(TestGame game, bool trial, Keys lobbyKey = Keys.None)
        {
            GameHost.HostSystemLink(game, trial);
            // The lobby key is pressed after hosting and before the round starts, so it can change
            // the mode; Keys.None skips the press.
            if (lobbyKey != Keys.None)
                game.Press(lobbyKey);
            GameHost.StartRound(game);
            LocalPlayer player = Game1.gamePlay.localPlayers[0];
            // The twenty-one long steps outlast the countdown, and the single step after them is
            // taken before the player is handed back for input.
            game.Step(999, 21);
            game.Step();
            return player;
        }

        static void Walk(TestGame game, int steps)
        {
            // W is released after the steps so the held key does not carry into later input.
            game.Hold(Keys.W);
            game.Step(16, steps);
            game.Release(Keys.W);
        }

        [Fact]
        public void AWallRefusesAStepWhileOpenFloorLetsThePlayerWalk()
        {
            GameHost.Run(game =>
            {
                LocalPlayer player = StartedRound(game, true);

                // Position and facing are reset so the nine-step walk starts from a known point.
                player.cameraPosition = new Vector3(0, 0, 0);
                player.cameraRotation = Vector3.Zero;
                Walk(game, 9);
                Assert.Equal(3f, player.cameraPosition.Z, 1);

                // The west wall's face is at x = -118.5; the player is 1.5 wide.
                player.cameraPosition = new Vector3(-112, 0, 0);
                // A yaw of minus a quarter turn faces the player toward negative x, at the west
                // wall.
                player.cameraRotation = new Vector3(0, -MathHelper.PiOver2, 0);
                Walk(game, 60);
                // With no wall, sixty steps at a third of a unit each would carry the player from
                // -112 to about -132, so a final x between -117.5 and -116 shows the wall stopped
                // them.
                Assert.InRange(player.cameraPosition.X, -117.5f, -116f);
            });
        }

        [Fact]
        public void PauseSettingsChangeOnceAPressAndLeaveToThePauseMenuFromWhichTheRoundResumes()
        {
            GameHost.Run(game =>
            {
                LocalPlayer player = StartedRound(game, true);
                // The starting settings are recorded so the checks are relative to whatever the
                // save held.
                bool inverted = Game1.playerOneStats.Inverted;
                float sensitivity = Game1.playerOneStats.Sensitivity;

                game.Press(Keys.Escape);
                GameHost.Choose(game, 1);
                game.Press(Keys.Enter);
                Assert.Equal(!inverted, Game1.playerOneStats.Inverted);
                GameHost.Choose(game, 1);
                // The expected value is rounded to one decimal so float drift, such as 0.6000001
                // for 0.5 plus 0.1, is not compared.
                Assert.Equal(Math.Round(sensitivity + 0.1f, 1), Game1.playerOneStats.Sensitivity, 3);

                // Escape leaves for the pause menu, on Settings; Enter opens it again.
                game.Press(Keys.Escape);
                game.Press(Keys.Enter);
                // Inverted is still flipped only once, so reopening Settings with Enter does not
                // toggle it again.
                Assert.Equal(!inverted, Game1.playerOneStats.Inverted);

                // Back, then Resume: the held Enter stays on the pause menu.
                GameHost.Choose(game, 2);
                // Up then Enter picks Resume, and the walk below checks that movement works again.
                game.Press(Keys.Up);
                game.Press(Keys.Enter);
                player.cameraPosition = new Vector3(0, 0, 0);
                player.cameraRotation = Vector3.Zero;
                Walk(game, 9);
                Assert.Equal(3f, player.cameraPosition.Z, 1);
            });
        }

        [Fact]
        public void AShotOfPlayerTwosAtATargetReachesPlayerOnesTargetsAndTheRestOfThePacketToo()
        {
            GameHost.Run(game =>
            {
                GameHost.HostSystemLink(game);
                GameHost.AddPlayerTwo(game);
                GameHost.StartRound(game);
                game.Step(999, 21);
                LocalPlayer one = Game1.gamePlay.localPlayers[0];
                LocalPlayer two = Game1.gamePlay.localPlayers[1];

                // As the rifle records a hit on target 3 and the shot it fired.
                two.gamertagHit = "3";
                two.bulletDamage = 30;
                two.hasFiredBullet = true;
                two.bulletPos = new Vector3(10, 0, 20);
                two.bulletDir = Vector3.Forward;
                // The bullet count is taken first so the test can check that exactly one bullet
                // arrives.
                int bullets = one.bullets.Count;
                // Two steps give time for the packet to be sent and read.
                game.Step(16, 2);

                // A 30-damage hit leaves the target at 70.
                Assert.Equal(70, one.bots.Single(b => b.id == "3").Health);
                Assert.Equal(bullets + 1, one.bullets.Count);
                // The shot from z = 20 along Vector3.Forward arrives five units on, at z = 15.
                Assert.Equal(new Vector3(10, 0, 15), one.bullets.Last().BPos);
            });
        }

        [Fact]
        public void WalkingOverARiflePickupGivesTheRifle()
        {
            GameHost.Run(game =>
            {
                LocalPlayer player = StartedRound(game, false);
                // The full version with no lobby key plays mode 1, starting on weapon 0.
                Assert.Equal(1, player.gameMode);
                Assert.Equal(0, player.selectedWeapon);

                player.cameraPosition = new Vector3(130, 0, 196);
                player.cameraRotation = Vector3.Zero;
                game.Frame();
                // A frame at z = 196 does not yet pick up the rifle.
                Assert.Equal(0, player.selectedWeapon);

                // Six steps move the player about two units on, onto the pickup, which selects
                // weapon 1.
                Walk(game, 6);
                game.Frame();
                Assert.Equal(1, player.selectedWeapon);
            });
        }

        [Fact]
        public void APlayerWhoDiesHoldingTheHandgunLeavesAHandgunPickup()
        {
            GameHost.Run(game =>
            {
                LocalPlayer player = StartedRound(game, false);
                player.cameraPosition = new Vector3(-60, 0, 179);
                game.Frame();
                // Standing on the handgun pickup at (-60, 0, 179) selects weapon 2.
                Assert.Equal(2, player.selectedWeapon);

                player.cameraPosition = new Vector3(0, 0, 150);
                // Zero health at z = 150 kills the player on the next step, holding the handgun.
                player.health = 0;
                game.Step();
                Assert.Equal(LocalPlayer.PlayerState.Dead, player.playerState);

                game.Step(999, 12);
                Assert.Equal(LocalPlayer.PlayerState.Alive, player.playerState);
                // After respawning, the player is back on weapon 0.
                Assert.Equal(0, player.selectedWeapon);
                // A respawned player drops in from above.
                game.Step(16, 40);

                // The handgun lies five units on from where its holder fell.
                player.cameraPosition = new Vector3(0, 0, 154);
                game.Frame();
                Assert.Equal(2, player.selectedWeapon);
            });
        }

        [Fact]
        public void TheShootingRangeStartsWithItsTargetsAndEndsWhenTheLastFalls()
        {
            GameHost.Run(game =>
            {
                LocalPlayer player = StartedRound(game, true);
                // The trial round plays mode 2, with ten targets and no zombies.
                Assert.Equal(2, player.gameMode);
                Assert.Equal(10, player.bots.Count);
                Assert.All(player.bots, bot => Assert.False(bot.Zombie));

                foreach (Player bot in player.bots.Take(9))
                    bot.Health = 0;
                game.Step(16, 12);
                Assert.Single(player.bots);
                // With one target left, twenty-one long steps pass and the round is still in play.
                game.Step(999, 21);
                Assert.Equal(Game1.GameType.Game, Game1.gametype);

                player.bots[0].Health = 0;
                // Once the last target falls, the round ends and both the session and Game1 return
                // to the lobby.
                game.Step(16, 2);
                game.Step(999, 22);
                Assert.Equal(NetworkSessionState.Lobby, Game1.netCode.networkSession.SessionState);
                Assert.Equal(Game1.GameType.Lobby, Game1.gametype);
            });
        }

        [Fact]
        public void SurvivalCountsWavesUpToMaxWavesWithTheBossInTheLast()
        {
            GameHost.Run(game =>
            {
                // The host's Left in the lobby turns free-for-all into survival.
                LocalPlayer player = StartedRound(game, false, Keys.Left);
                // Left in the lobby gives mode 3.
                Assert.Equal(3, player.gameMode);

                List<int> wavesFought = new List<int>();
                List<int> zombies = new List<int>();
                List<int> bosses = new List<int>();
                // At most 300 long steps are taken, which bounds the loop if the round never ends;
                // it stops as soon as the game leaves play.
                for (int second = 0; second < 300 && Game1.gametype == Game1.GameType.Game; second++)
                {
                    game.Step(999);
                    // Steps with no bots fall between waves and record nothing.
                    if (player.bots.Count == 0)
                        continue;

                    wavesFought.Add(SpawnBots.waveNumber);
                    zombies.Add(player.bots.Count(b => b.Zombie && !b.isBoss));
                    bosses.Add(player.bots.Count(b => b.isBoss));
                    game.Frame();
                    foreach (Player bot in player.bots)
                        bot.Health = 0;
                    // The loop waits until the dead bots are gone, so each wave is counted only
                    // once.
                    while (player.bots.Count > 0)
                        game.Step();
                }

                // Every wave from 1 to maxWaves is fought once, in order.
                Assert.Equal(Enumerable.Range(1, SpawnBots.maxWaves), wavesFought);
                // Each wave has more ordinary zombies than the one before it.
                Assert.True(zombies.Zip(zombies.Skip(1), (a, b) => b > a).All(more => more));
                // The boss count is zero in each wave except the last, which has one.
                Assert.Equal(Enumerable.Repeat(0, SpawnBots.maxWaves - 1).Append(1), bosses);
                Assert.Equal(Game1.GameType.Lobby, Game1.gametype);
            });
        }
    }
}
