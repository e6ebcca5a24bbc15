/*
 * Checks the map rules without playing a round: where CollisionModel puts the boxes of walls,
 * floor, towers and the big wall, where Drops places pickups, where SpawnBots places bots and how
 * PlayerStats reads a save. The map tests run inside GameHost.Run so that Game1's models are
 * loaded. InsideTheWalls and ObstacleBoxes give a shared play area and obstacle list for the
 * pickup and spawn checks. The bot test sets the static SpawnBots.waveNumber itself and leaves it
 * at maxWaves + 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BattleCubes.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace BattleCubes.Tests
{
    /// <summary>
    /// The rules the rounds rest on: the map's collision boxes, where bots and pickups stand, and
    /// how a save is read back.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Inside the four rows of walls, with room for a player.
        /// </summary>
        static bool InsideTheWalls(Vector3 position)
        {
            // The bounds are open, so x runs from -115 to 340 and z from -120 to 380, both ends
            // excluded, which keeps a player-sized gap from each row of walls.
            return position.X > -115 && position.X < 340 && position.Z > -120 && position.Z < 380;
        }

        static List<BoundingBox> ObstacleBoxes()
        {
            // Towers and big walls are placed unturned at y = -1.
            Vector3[] towers = { new Vector3(67, -1, 155.61f), new Vector3(163.24f, -1, 111.89f), new Vector3(113.46f, -1, 14.47f),
                new Vector3(-28.31f, -1, 82.28f), new Vector3(225, -1, 230), new Vector3(48.94f, -1, 278.08f) };
            Vector3[] bigWalls = { new Vector3(59.48f, -1, 60.07f), new Vector3(176.25f, -1, 281.51f),
                new Vector3(38.18f, -1, 209.34f), new Vector3(218f, -1, 60f) };
            // One model can give several boxes, so they are flattened into one list.
            return towers.SelectMany(p => new CollisionModel(Game1.towerModel, p, Vector3.Zero, false, 0).GetBounding)
                .Concat(bigWalls.SelectMany(p => new CollisionModel(Game1.bigWallModel, p, Vector3.Zero, false, 0).GetBounding))
                .ToList();
        }

        [Fact]
        public void CollisionBoxesStandWhereTheModelsAreDrawn()
        {
            GameHost.Run(game =>
            {
                // A wall turned 90 degrees runs along x; a floor tile's top stays under the
                // player's feet.
                BoundingBox turned = new CollisionModel(Game1.wallModel, new Vector3(32.1f, -1, 385), new Vector3(0, 90, 0), false, 0).GetBounding.Single();
                // A 90-degree yaw lays the wall more than 45 units along x and under 5 along z.
                Assert.True(turned.Max.X - turned.Min.X > 45 && turned.Max.Z - turned.Min.Z < 5);
                BoundingBox floor = new CollisionModel(Game1.floor, new Vector3(0, -2, 0), Vector3.Zero, false, 0).GetBounding.Single();
                // The floor at y = -2 must not touch a 1.5-radius sphere at the origin, so a
                // player standing at y = 0 is never blocked by it.
                Assert.False(floor.Intersects(new BoundingSphere(Vector3.Zero, 1.5f)));
                // The floor covers at least 257.5 by 274.5 units.
                Assert.True(floor.Max.X - floor.Min.X >= 257.5f && floor.Max.Z - floor.Min.Z >= 274.5f);

                // The 4wall is two arms, so the spawn in its corner is free.
                List<BoundingBox> arms = new CollisionModel(Game1.bigWallModel, new Vector3(59.48f, -1, 60.07f), Vector3.Zero, false, 0).GetBounding;
                Assert.Equal(2, arms.Count);
                Assert.All(ObstacleBoxes(), box =>
                {
                    // These two spawn points must clear every tower and big-wall box.
                    Assert.False(box.Intersects(new BoundingSphere(new Vector3(52.89f, 0, 54.82f), 1.5f)));
                    Assert.False(box.Intersects(new BoundingSphere(new Vector3(48.38f, 0, 291.73f), 1.5f)));
                });
            });
        }

        [Fact]
        public void PickupsLieInsideTheWallsOffEveryObstacleAndTheKnifeDropsNothing()
        {
            GameHost.Run(game =>
            {
                Gameplay.Drops.Drops drops = new Gameplay.Drops.Drops();
                drops.Initialize();
                // Rifle, handgun and health-kit positions are pooled so one set of checks covers
                // them all.
                List<Vector3> spots = drops.getWepList.Select(r => r.riflePos)
                    .Concat(drops.getHandgunList.Select(h => h.wepPos))
                    .Concat(drops.getHealthKitList.Select(h => h.pos)).ToList();
                Assert.NotEmpty(drops.getWepList);
                Assert.NotEmpty(drops.getHandgunList);
                Assert.NotEmpty(drops.getHealthKitList);
                List<BoundingBox> obstacles = ObstacleBoxes();
                Assert.All(spots, spot =>
                {
                    Assert.True(InsideTheWalls(spot));
                    // The sphere is raised one unit, to where a player would touch the pickup, and
                    // its 1.5 radius matches the player's width.
                    Assert.DoesNotContain(obstacles, box => box.Intersects(new BoundingSphere(spot + Vector3.Up, 1.5f)));
                });

                int count = spots.Count;
                // Adding with weapon index 0 must leave the total number of pickups unchanged.
                drops.Add(0, Vector3.Zero);
                Assert.Equal(count, drops.getWepList.Count + drops.getHandgunList.Count + drops.getHealthKitList.Count);
            });
        }

        [Fact]
        public void BotsHaveIdsFromOneAndStandInsideTheWalls()
        {
            // One call to GetBots(2) is checked, plus one call to GetBots(3) for each wave number.
            List<List<Player>> rounds = new List<List<Player>> { SpawnBots.GetBots(2) };
            for (SpawnBots.waveNumber = 1; SpawnBots.waveNumber <= SpawnBots.maxWaves; SpawnBots.waveNumber++)
                rounds.Add(SpawnBots.GetBots(3));

            Assert.All(rounds, bots =>
            {
                // Bot ids run "1", "2" and so on up to the bot count, in list order.
                Assert.Equal(Enumerable.Range(1, bots.Count).Select(i => i.ToString()), bots.Select(b => b.id));
                Assert.All(bots, bot => Assert.True(InsideTheWalls(bot.playerPos), bot.playerPos.ToString()));
                // No two bots share a spawn position.
                Assert.Equal(bots.Count, bots.Select(b => b.playerPos).Distinct().Count());
            });
            Assert.Empty(SpawnBots.GetBots(1));
        }

        [Fact]
        public void AShortSaveKeepsWhatWasReadAndAZeroSensitivityBecomesOne()
        {
            // The save folder is created before the host starts, so the file can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(GameHost.SaveFile("Player1")));
            GameHost.Run(game =>
            {
                if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                    Guide.ShowSignIn(1, false);
                // The unreadable "x" in the fifth line leaves Hat at 0, and Sensitivity is 1
                // rather than the 0.5 written later, so the values read before the bad line are
                // kept.
                File.WriteAllLines(GameHost.SaveFile("Player1"), new[] { "[Stats]", "4", "9", "True", "x", "1", "1", "0.5" });
                PlayerStats stats = new PlayerStats();
                stats.Init(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.Equal(4, stats.Kills);
                Assert.Equal(9, stats.Deaths);
                Assert.True(stats.Inverted);
                Assert.Equal(0, stats.Hat);
                Assert.Equal(1f, stats.Sensitivity);

                File.WriteAllLines(GameHost.SaveFile("Player1"), new[] { "[Stats]", "4", "9", "True", "3", "0", "0", "0" });
                // ReloadStats reads the file again, and the zero sensitivity in this save reads
                // back as 1.
                stats.ReloadStats();
                Assert.Equal(3, stats.Hat);
                Assert.Equal(1f, stats.Sensitivity);
            });
        }
    }
}
