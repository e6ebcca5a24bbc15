/*
 * Keeps one gamer's kill and death totals, control settings and outfit choices and persists them
 * as a text file named after the gamertag. Init stores the gamer and opens the storage device
 * selector; its callback keeps the chosen device and loads the file. ReloadStats and Save act only
 * once that device is set and connected, and both open the same container synchronously by waiting
 * on the async handle.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace BattleCubes
{
    public class PlayerStats
    {
        private int kills = 0;

        public int Kills
        {
            get { return kills; }
            set { kills = value; }
        }
        private int deaths = 0;

        public int Deaths
        {
            get { return deaths; }
            set { deaths = value; }
        }
        private bool inverted = false;

        public bool Inverted
        {
            get { return inverted; }
            set { inverted = value; }
        }

        private float sensitivity = 1;

        public float Sensitivity
        {
            get { return sensitivity; }
            set { sensitivity = value; }
        }
        private int hat = 0;

        public int Hat
        {
            get { return hat; }
            set { hat = value; }
        }
        /// <summary>
        /// coat and glasses have no accessors but still round-trip through the save file.
        /// </summary>
        private int coat = 0;

        private int glasses = 0;

        private Gamer gamer;
        private StorageDevice device;

        public void Init(Gamer g)
        {
            gamer = g;
            AsyncCallback callBack = new AsyncCallback(GetDevice);
            StorageDevice.BeginShowSelector(callBack, null);
        }

        /// <summary>
        /// Runs when the selector closes; a null or disconnected device leaves every stat at its
        /// current value.
        /// </summary>
        private void GetDevice(IAsyncResult result)
        {
            device = StorageDevice.EndShowSelector(result);
            if (device == null)
                return;

            if (device.IsConnected)
            {
                LoadStats(device);
            }
        }

        private void LoadStats(StorageDevice device)
        {
            IAsyncResult iar = device.BeginOpenContainer("BattleCubesSave", null, null);
            iar.AsyncWaitHandle.WaitOne();
            StorageContainer storage = device.EndOpenContainer(iar);
            iar.AsyncWaitHandle.Close();

            string loadName = gamer.Gamertag + ".sav";

            // No save yet: keep the current values.
            if (!storage.FileExists(loadName))
            {
                storage.Dispose();
                return;
            }

            Stream stream = storage.OpenFile(loadName, FileMode.Open);

            using (StreamReader reader = new StreamReader(stream))
            {
                // Reads in the same order Save writes, after skipping the header line. A parse
                // failure stops reading, so fields read before it keep their loaded values and
                // later ones keep their old ones.
                try
                {
                    reader.ReadLine();
                    kills = Convert.ToInt32(reader.ReadLine());
                    deaths = Convert.ToInt32(reader.ReadLine());
                    inverted = Convert.ToBoolean(reader.ReadLine());
                    hat = Convert.ToInt32(reader.ReadLine());
                    coat = Convert.ToInt32(reader.ReadLine());
                    glasses = Convert.ToInt32(reader.ReadLine());
                    // Past the end ReadLine gives null, which Convert turns into 0, so a file
                    // without this line yields sensitivity 0, which is then reset to 1.
                    sensitivity = (float)Convert.ToDouble(reader.ReadLine());
                }
                catch
                {
                    //Stop on error
                }

                reader.Close();
            }

            storage.Dispose();
            stream.Close();
            stream.Dispose();
            if (sensitivity == 0)
                sensitivity = 1;
        }

        private bool DeviceConnected()
        {
            if (device == null)
                return false;

            return device.IsConnected;
        }

        /// <summary>
        /// Re-reads the file, but only after Init's callback has stored a connected device.
        /// </summary>
        public void ReloadStats()
        {
            if (gamer == null)
                return;

            if (!DeviceConnected())
                return;

            LoadStats(device);
        }

        public void Save()
        {
            if (!DeviceConnected())
                return;

            IAsyncResult iar = device.BeginOpenContainer("BattleCubesSave", null, null);
            iar.AsyncWaitHandle.WaitOne();
            StorageContainer storage = device.EndOpenContainer(iar);
            iar.AsyncWaitHandle.Close();

            string saveName = gamer.Gamertag + ".sav";

            // The old file is deleted first so that CreateNew can open the name without failing.
            if (storage.FileExists(saveName))
            {
                storage.DeleteFile(saveName);
            }

            Stream stream = storage.OpenFile(saveName, FileMode.CreateNew);

            using (StreamWriter writer = new StreamWriter(stream))
            {
                // Line order here must match LoadStats.
                writer.WriteLine("[Stats]");
                writer.WriteLine(kills);
                writer.WriteLine(deaths);
                writer.WriteLine(inverted);
                writer.WriteLine(hat);
                writer.WriteLine(coat);
                writer.WriteLine(glasses);
                writer.WriteLine(sensitivity);
                writer.Close();
            }


            storage.Dispose();
            stream.Close();
            stream.Dispose();
        }
    }
}
