using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BattleCubes.Gameplay
{
    /// <summary>
    /// Makes the bots of the co-op modes: the shooting range's targets and the survival waves.
    /// </summary>
    public class SpawnBots
    {
        /// <summary>
        /// The survival wave now played, counted from 1.
        /// </summary>
        public static int waveNumber = 0;
        public static int maxWaves = 5;

        /// <summary>
        /// Map interior, clear of the walls; the co-op modes place no towers or 4walls.
        /// </summary>
        const float minX = -100f, maxX = 325f, minZ = -105f, maxZ = 365f;

        /// <summary>
        /// Mode 2 gives the shooting range's targets, standing still; mode 3 the zombies of the
        /// current wave, with a boss in the last. Ids count from 1.
        /// </summary>
        public static List<Player> GetBots(int gameMode)
        {
            List<Player> bots = new List<Player>();

            if (gameMode == 2)
            {
                // Two rows of five targets across the middle of the map.
                for (int i = 0; i < 10; i++)
                {
                    Player target = new Player(i + 1);
                    target.playerPos = new Vector3(-60 + (i % 5) * 80, 0, 100 + (i / 5) * 120);
                    bots.Add(target);
                }
            }
            else if (gameMode == 3)
            {
                int count = 3 + 2 * waveNumber;
                for (int i = 0; i < count; i++)
                {
                    Player zombie = new Player(i + 1);
                    zombie.Zombie = true;
                    zombie.playerPos = EdgeSpot(i, count);
                    bots.Add(zombie);
                }

                if (waveNumber == maxWaves)
                {
                    Player boss = new Player(count + 1, 0.4f);
                    boss.Zombie = true;
                    boss.isBoss = true;
                    boss.playerPos = new Vector3(maxX, 0, maxZ);
                    bots.Add(boss);
                }
            }

            return bots;
        }

        /// <summary>
        /// Spreads the zombies evenly along the inside of the walls, so they come in from the
        /// edges.
        /// </summary>
        static Vector3 EdgeSpot(int i, int count)
        {
            float width = maxX - minX;
            float depth = maxZ - minZ;
            float along = (2 * (width + depth)) * i / count;

            if (along < width)
                return new Vector3(minX + along, 0, minZ);
            along -= width;
            if (along < depth)
                return new Vector3(maxX, 0, minZ + along);
            along -= depth;
            if (along < width)
                return new Vector3(maxX - along, 0, maxZ);
            along -= width;
            return new Vector3(minX, 0, maxZ - along);
        }
    }
}
