/*
 * Holds a fixed table of spawn entries and hands one out at random. Each entry is a two-element
 * array: a position at height zero, then a second vector of small values. Initialize must run with
 * mode 1 or more before SpawnPlayer is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace BattleCubes.Gameplay
{
    public class Spawn
    {
        private List<Vector3[]> spawns = new List<Vector3[]>();

        /// <summary>
        /// Adds 14 entries for any mode of 1 or more and nothing otherwise. Each call appends
        /// again, so a second call leaves every entry in the list twice.
        /// </summary>
        public void Initialize(int mode)
        {
            if (mode >= 1)
            {
                spawns.Add(new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(0, 0, 0) });

                spawns.Add(new Vector3[] { new Vector3(52.89f, 0f, 54.82f), new Vector3(0f, -2.22f, 0) });
                spawns.Add(new Vector3[] { new Vector3(28.37f, 0f, 70.33f), new Vector3(0, -2.81f, 0) });
                spawns.Add(new Vector3[] { new Vector3(-13.01f, 0f, 64.60f), new Vector3(0, -3.76f, 0) });
                spawns.Add(new Vector3[] { new Vector3(-38.34f, 0f, 46.19f), new Vector3(0, -4.31f, 0) });
                spawns.Add(new Vector3[] { new Vector3(-41.98f, 0f, 29.98f), new Vector3(0, -4.7f, 0) });
                spawns.Add(new Vector3[] { new Vector3(-25.41f, 0f, 3.49f), new Vector3(0, -5.31f, 0) });
                spawns.Add(new Vector3[] { new Vector3(200.5f, 0f, -35f), new Vector3(0.04f, -0.511f, 0f) });
                spawns.Add(new Vector3[] { new Vector3(270.1f, 0f, 116.47f), new Vector3(0, -1.69f, 0) });
                spawns.Add(new Vector3[] { new Vector3(254.85f, 0f, 253.28f), new Vector3(0, -2.37f, 0) });
                spawns.Add(new Vector3[] { new Vector3(145.74f, 0f, 290.29f), new Vector3(0, -2.77f, 0) });
                spawns.Add(new Vector3[] { new Vector3(48.38f, 0f, 291.73f), new Vector3(0, -3.04f, 0) });
                spawns.Add(new Vector3[] { new Vector3(-38.38f, 0f, 226.44f), new Vector3(0, -4.01f, 0) });
                spawns.Add(new Vector3[] { new Vector3(-41.94f, 0f, 145.08f), new Vector3(0, -4.68f, 0) });
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changing its vectors changes that spawn for later
        /// calls. With an empty list, Next(0, 0) returns 0 and the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Vector3[] SpawnPlayer(int mode)
        {
            Random rand = new Random();
            return spawns[rand.Next(0, spawns.Count)];
        }
    }
}
