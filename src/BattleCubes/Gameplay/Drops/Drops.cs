/*
 * Keeps the pickups lying in the map in three lists, one for each kind. Initialize empties the
 * lists and puts one pickup on each fixed spot: two rifles, two handguns and three health kits.
 * Add drops a rifle or a handgun by weapon number, and the remove methods take a given pickup out
 * again. Update and Draw pass the frame's time and camera to every pickup in all three lists.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BattleCubes.Gameplay.Drops.Weapons;

namespace BattleCubes.Gameplay.Drops
{
    /// <summary>
    /// One player's pickups: rifles, handguns and health kits lying in the map.
    /// </summary>
    public class Drops
    {
        /// <summary>
        /// The getters return these lists themselves, not copies, so changes made through them or
        /// through the remove methods are seen by every holder.
        /// </summary>
        List<AssaultRifle> assaultRifles = new List<AssaultRifle>();
        List<Handgun> handguns = new List<Handgun>();
        List<HealthKit> healthKits = new List<HealthKit>();

        /// <summary>
        /// Pickup spots of a round, inside the walls and clear of every tower and 4wall.
        /// </summary>
        static readonly Vector3[] rifleSpots = { new Vector3(130, -1, 200), new Vector3(280, -1, 20) };
        static readonly Vector3[] handgunSpots = { new Vector3(-60, -1, 180), new Vector3(300, -1, 330) };
        static readonly Vector3[] healthKitSpots = { new Vector3(100, -1, 100), new Vector3(200, -1, 180), new Vector3(-80, -1, 300) };

        public List<AssaultRifle> getWepList
        {
            get { return assaultRifles; }
        }

        public List<Handgun> getHandgunList
        {
            get { return handguns; }
        }

        public List<HealthKit> getHealthKitList
        {
            get { return healthKits; }
        }

        /// <summary>
        /// Lays out a round's pickups.
        /// </summary>
        public void Initialize()
        {
            // Emptying the lists first lets Initialize run again for a new round without adding
            // this round's pickups to the last round's.
            Clear();

            // Weapons go through Add by number, 1 for a rifle and 2 for a handgun. Add has no
            // number for health kits, so they are built here instead.
            foreach (Vector3 spot in rifleSpots)
                Add(1, spot);
            foreach (Vector3 spot in handgunSpots)
                Add(2, spot);
            foreach (Vector3 spot in healthKitSpots)
            {
                HealthKit kit = new HealthKit();
                kit.Initialize(Game1.healthKit, spot);
                healthKits.Add(kit);
            }
        }

        public void Clear()
        {
            assaultRifles.Clear();
            handguns.Clear();
            healthKits.Clear();
        }

        /// <summary>
        /// Drops a weapon at a position: 1 a rifle, 2 a handgun; 0, the knife, drops nothing.
        /// </summary>
        public void Add(int weapon, Vector3 position)
        {
            // Any other number, 0 included, adds nothing.
            if (weapon == 1)
            {
                AssaultRifle rifle = new AssaultRifle();
                rifle.Initialize(Game1.assaultRifleModel, position);
                assaultRifles.Add(rifle);
            }
            else if (weapon == 2)
            {
                Handgun handgun = new Handgun();
                handgun.Initialize(Game1.handgunModel, position);
                handguns.Add(handgun);
            }
        }

        public void removeAssaultDrop(AssaultRifle rifle)
        {
            // Removes by reference, so a rifle that is not in the list leaves the list unchanged.
            assaultRifles.Remove(rifle);
        }

        public void removeHandgunDrop(Handgun handgun)
        {
            handguns.Remove(handgun);
        }

        public void removeHealthKitDrop(HealthKit healthKit)
        {
            healthKits.Remove(healthKit);
        }

        public void Update(GameTime gameTime)
        {
            // No list may change while these loops run. A pickup removed from inside its own
            // Update would make the foreach throw.
            foreach (AssaultRifle rifle in assaultRifles)
                rifle.Update(gameTime);
            foreach (Handgun handgun in handguns)
                handgun.Update(gameTime);
            foreach (HealthKit kit in healthKits)
                kit.Update(gameTime);
        }

        public void Draw(Vector3 cameraPosition, Vector3 cameraRotation, Vector3 cameraLookat, float aspectRatio, float fov, float nearDistance, float farDistance, string effectName, Matrix proj)
        {
            // Every pickup gets the same camera arguments unchanged: rifles first, then handguns,
            // then kits.
            foreach (AssaultRifle rifle in assaultRifles)
                rifle.Draw(cameraPosition, cameraRotation, cameraLookat, aspectRatio, fov, nearDistance, farDistance, effectName, proj);
            foreach (Handgun handgun in handguns)
                handgun.Draw(cameraPosition, cameraRotation, cameraLookat, aspectRatio, fov, nearDistance, farDistance, effectName, proj);
            foreach (HealthKit kit in healthKits)
                kit.Draw(cameraPosition, cameraRotation, cameraLookat, aspectRatio, fov, nearDistance, farDistance, effectName, proj);
        }
    }
}
