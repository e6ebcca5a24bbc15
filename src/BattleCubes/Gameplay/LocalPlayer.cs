/*
 * Runs one local player's share of a networked match: input, movement against collision models,
 * bots, HUD drawing and one network packet per update. Initialize resets per-match state and must
 * run before Update, because Update reads the session, bots and collision list that it builds.
 * Update ends in HandleGameplayInput, which reads every pending packet from other gamers before
 * writing one packet about this player. Pickups, hits, kills and bot targets are held in one-shot
 * fields that Update or Draw set and UpdateInput sends and clears, so the writer and
 * ReceiveNetworkData must keep one field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using BattleCubes.Gameplay.Drops;
using BattleCubes.Gameplay.Drops.Weapons;
using Microsoft.Xna.Framework.GamerServices;
using BattleCubes.Gameplay.Effects;
using BattleCubes.Settings;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace BattleCubes.Gameplay
{
    /// <summary>
    /// Holds all per-player state as instance fields. Two instances can exist in split screen, so
    /// several branches compare playerIndex with Controller.playerOne and playerTwo to pick the
    /// matching stats record, local network gamer and font.
    /// </summary>
    public class LocalPlayer
    {
        /// <summary>
        /// Update runs Movements only in Alive and hands control to the Dead screen object in Dead;
        /// Initialize always starts a match in Alive.
        /// </summary>
        public enum PlayerState { Dead, Spawning, Alive, FirstSpawn }

        #region Variables

        /// <summary>
        /// Accumulates game time for the frame-rate counter. Update subtracts whole seconds, so any
        /// leftover time carries into the next one-second window.
        /// </summary>
        TimeSpan elapsedTime;
        /// <summary>
        /// Cursor position the mouse was last reset to. Movements measures look deltas against it
        /// and recentres the cursor on every call.
        /// </summary>
        int mousePositionX;
        int mousePositionY;
        /// <summary>
        /// Current jump height. It is added to the camera's Y for rendering and for the position
        /// field of each packet. 0 means on the ground, and a new jump may start only at exactly 0.
        /// </summary>
        public float upwards = 0.0f;
        Texture2D bloodTexture;
        Texture2D pauseTexture;
        PlayerIndex playerIndex;
        KeyboardState keyState;
        GamePadState gamePad;
        /// <summary>
        /// Bullet marked for removal by a 3D pass and removed later in Draw, so the bullet list is
        /// never changed while it is being enumerated.
        /// </summary>
        Bullet removeBullet;
        /// <summary>
        /// Last view times projection, set by DrawCollisions on every pass.
        /// </summary>
        public Matrix viewproj;
        SoundEffectInstance inGameMusic;
        string[] menuObjects;

        /// <summary>
        /// Eye position on the ground plane. The jump height is kept separately in upwards and is
        /// added only where the eye position is built for drawing and for the packet.
        /// </summary>
        public Vector3 cameraPosition = new Vector3(0.0f, 0.0f, 0.0f);
        public Vector3 cameraLookat = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Euler angles in radians: X is pitch, Y is yaw. Z is set to 90 degrees on death and
        /// copied into the corpse; the view matrix uses only X and Y.
        /// </summary>
        public Vector3 cameraRotation = new Vector3(0, 0, 0);
        /// <summary>
        /// Forward axis before rotation. Movement turns it by yaw only, so looking up or down never
        /// moves the player vertically; the view turns it by pitch and then yaw.
        /// </summary>
        public Vector3 cameraReference = new Vector3(0.0f, 0.0f, 1.0f);

        int frameRate = 0;
        int frameCounter = 0;
        /// <summary>
        /// While true, Update runs the pause menu instead of play. The network exchange at the end
        /// of Update still runs, so other gamers keep receiving this player's state.
        /// </summary>
        bool isPaused = false;
        /// <summary>
        /// Re-armed at the top of Update only when Escape and Start are both up, so a held key
        /// cannot toggle pause on every update.
        /// </summary>
        bool canPause = false;
        int check = 0;
        /// <summary>
        /// Starts at 100. Hits and zombie contact lower it, health kits raise it up to 100, and 0
        /// or less kills the player during the Alive branch of Update.
        /// </summary>
        public int health = 100;
        /// <summary>
        /// Displayed health, which eases toward health at 0.5 per update.
        /// </summary>
        float tempHealth = 0;
        bool goUpwards = false;
        /// <summary>
        /// Per-update jump step. While rising it is added to upwards and reduced by 0.03 each
        /// update; Initialize and landing restore it to 0.5.
        /// </summary>
        float jumpInfo = 0.5f;
        bool isWalking = false;
        bool isRunning = false;
        bool isJumping = false;
        int runningTimer = 0;
        int walkingTimer = 0;
        int milliseconds = 0;
        /// <summary>
        /// Collision sphere of radius 1.5, used by BoundsCheck3D, by drop pickups and by bot
        /// contact. The draw passes move its centre to the eye position every frame.
        /// </summary>
        BoundingSphere playerSphere = new BoundingSphere(new Vector3(0, -1, 0), 1.5f);
        BoundingSphere playerSphere2 = new BoundingSphere(new Vector3(0, -1, 0), 1.5f);
        Inventory inventory = new Inventory();
        /// <summary>
        /// Index of the held weapon. Pickups set 1 for the assault rifle and 2 for the handgun, bot
        /// modes start on 1, and GameOver resets it to 0.
        /// </summary>
        public int selectedWeapon = 0;
        /// <summary>
        /// Name or bot id of the last target hit. A non-empty value makes UpdateInput send one hit
        /// record together with bulletDamage and then clear it.
        /// </summary>
        public string gamertagHit = "";
        public int bulletDamage = 0;
        bool displayBlood = false;
        /// <summary>
        /// Shows the centre hit marker while true. Draw lowers fadeHitPlayer by 0.1 per frame and
        /// clears this flag at zero, so a marker starting at 1.0 lasts 10 frames.
        /// </summary>
        public bool hasHitPlayer = false;
        public float fadeHitPlayer = 0.0f;
        float fadeBlood = 0.0f;
        /// <summary>
        /// Death message built when this player dies. UpdateInput sends it once and clears it, and
        /// receivers use its prefix to credit the killer.
        /// </summary>
        string killString = "";
        /// <summary>
        /// Name taken from the hit packet that brought health to zero. An empty value means the
        /// death message names a bot.
        /// </summary>
        string killer = "";
        /// <summary>
        /// Per-match counts, reset in Initialize, sent in every packet and added to the saved stats
        /// by GameOver.
        /// </summary>
        int kills = 0;
        int deaths = 0;
        int exp = 0;
        public float fov = MathHelper.ToRadians(60.0f);
        /// <summary>
        /// Kill count at which ReceiveNetworkData ends the match. Only kills credited from received
        /// death messages count toward it.
        /// </summary>
        int maxKills = 15;
        public PlayerState playerState = PlayerState.Alive;
        Vector3 teddyRot = new Vector3(0, 0, 0);
        Drops.Drops drops = new Drops.Drops();
        /// <summary>
        /// Each pickup type uses two slots. The first holds the touched item until the pickup loop
        /// ends, so the drop list is not changed mid-enumeration. The Net copy holds it until
        /// UpdateInput sends its position.
        /// </summary>
        AssaultRifle removeAssault = null;
        AssaultRifle removeAssaultNet = null;
        Handgun removeHandgun = null;
        Handgun removeHandgunNet = null;
        HealthKit removeHealthKit = null;
        HealthKit removeHealthKitNet = null;

        /// <summary>
        /// Shot data for the next packet. It is sent only while hasFiredBullet is true, after which
        /// UpdateInput clears the flag.
        /// </summary>
        public Vector3 bulletDir = new Vector3(0, 0, 0);
        public Vector3 bulletPos = new Vector3(0, 0, 0);
        public Vector3 bulletRot = new Vector3(0, 0, 0);

        /// <summary>
        /// Death screen object, recreated on each death and updated only while playerState is Dead.
        /// </summary>
        Dead dead = new Dead();
        /// <summary>
        /// Corpses drawn in fixed poses. Update drops the oldest once the list holds more than 4
        /// entries, or more than 20 in bot modes.
        /// </summary>
        public List<Player> deadPlayers = new List<Player>();
        bool guideVisible = false;
        /// <summary>
        /// Reused for every packet. Initialize closes and recreates both, so nothing left over from
        /// a previous match carries into the new one.
        /// </summary>
        PacketReader packetReader = new PacketReader();
        PacketWriter packetWriter = new PacketWriter();
        /// <summary>
        /// Set once by GameOver. It stops movement and weapon updates, shows the game-over screen
        /// and is sent in every packet.
        /// </summary>
        bool gameOver = false;
        /// <summary>
        /// Milliseconds since game over. After 20000 the host ends the session's game.
        /// </summary>
        int gameOverCount = 0;
        /// <summary>
        /// Milliseconds counted toward the start countdown. A non-host replaces it once with the
        /// value from the first countdown packet it receives.
        /// </summary>
        int tillGameStart = 0;
        bool gameStarted = false;
        /// <summary>
        /// Set after the first countdown packet is handled, so later packets are read but do not
        /// overwrite tillGameStart.
        /// </summary>
        bool announcedStart = false;
        /// <summary>
        /// Milliseconds since updates began, counted up to 2000. Until it reaches two seconds,
        /// GameOver only clears gameStarted.
        /// </summary>
        int startDelay = 0;
        /// <summary>
        /// Scoreboard overlay alpha. Draw raises it by 0.05 per frame up to 0.5 while the board is
        /// shown and resets it to 0 when the board is hidden.
        /// </summary>
        float tabFade = 0;

        bool inverted = false;
        int Hat = 0;

        List<CollisionModel> collisionModels = new List<CollisionModel>();

        public List<Bullet> bullets = new List<Bullet>();
        public bool hasFiredBullet = false;
        /// <summary>
        /// Counts HandleGameplayInput calls; the session is pumped only on every fifth call.
        /// </summary>
        int networkSendTick = 0;
        /// <summary>
        /// Positional gunshot instances. Update disposes the oldest once more than 50 are held.
        /// </summary>
        List<SoundEffectInstance> soundEffectList = new List<SoundEffectInstance>();
        /// <summary>
        /// Scroll wheel value from the previous Movements call, compared with the current value to
        /// detect a scroll step.
        /// </summary>
        int prevWheel = 0;
        /// <summary>
        /// Latch for weapon switching. A switch clears it, and it is set again only once both D-pad
        /// left and right are released, so holding a direction switches once.
        /// </summary>
        bool canSwitchWeapons = false;
        /// <summary>
        /// Milliseconds of play since the countdown ended. It drives the music start and the course
        /// time shown in mode 2.
        /// </summary>
        int timeInGame = 0;

        /// <summary>
        /// Read from the session in Initialize. Mode 1 uses kill scoring and obstacles; mode 2
        /// spawns its bots once and ends when none remain; mode 3 spawns bots in waves with
        /// intermissions.
        /// </summary>
        public int gameMode = 1;
        public List<Player> bots = new List<Player>();

        /// <summary>
        /// Bot found at zero health during the bot loop. It is removed after the loop, and its id
        /// is kept in deadBotID for the next packet.
        /// </summary>
        Player deadBot = null;
        string deadBotID = "";

        /// <summary>
        /// Chase assignment made by the host in this update. An assignment requires an empty id, so
        /// at most one is made per update, and UpdateInput sends and clears all three fields.
        /// </summary>
        string targetBotID = "";
        Vector3 targetBotPos = Vector3.Zero;
        string targetBotName = "";

        /// <summary>
        /// Id of a bot told to stop chasing this player after their health ran out. It is sent once
        /// and cleared, like targetBotID.
        /// </summary>
        string noTargetBotID = "";

        /// <summary>
        /// True between waves in mode 3. Update counts intermissionTime and spawns the next wave
        /// once it passes 20000 ms.
        /// </summary>
        bool intermission = false;
        int intermissionTime = 0;

        /// <summary>
        /// Countdown length in seconds: 20 by default and 5 in mode 3.
        /// </summary>
        int secondsToGameStart = 20;
        /// <summary>
        /// Dead-gamer tally, rebuilt for every bot. When it equals the session's gamer count, the
        /// survival game is lost.
        /// </summary>
        int totalDeadPlayers = 0;

        /// <summary>
        /// Set when every gamer is dead; it keeps the survival success line off the game-over
        /// screen.
        /// </summary>
        bool survivalLose = false;

        /// <summary>
        /// Gamepad look multiplier taken from player stats; the mouse look path does not scale by
        /// it.
        /// </summary>
        float sensitivity = 1.0f;

        public SpriteFont font = null;

        /// <summary>
        /// Set once a second local player appears, which also switches to the smaller font.
        /// </summary>
        bool splitScreen = false;

        #endregion

        #region Settings

        /// <summary>
        /// Selects the pause page: empty for the main pause list, "Settings" for the options page.
        /// </summary>
        string topMenu = "";
        /// <summary>
        /// Edge latch for Enter and A in the pause menu. It is cleared after a selection and set
        /// again only once both are released, so one press acts once.
        /// </summary>
        bool pauseCanMove = false;
        int selectedMenuObject = 0;
        string[] menuObjects_Settings = new string[3];
        string[] menuObjects_Pause = new string[3];
        /// <summary>
        /// Alpha used for the menu item being drawn. It is set to logoFade for the selected item
        /// and back to 255 after each item.
        /// </summary>
        float selectedText = 255f;
        /// <summary>
        /// Pulsing alpha for the selected pause item. It moves between about 95 and 245 in steps of
        /// 5 per update.
        /// </summary>
        float logoFade = 0;
        /// <summary>
        /// Stats record edited by the settings page. It is chosen from playerIndex the first time
        /// the page opens.
        /// </summary>
        PlayerStats ps = null;
        /// <summary>
        /// Update counter for menu repeat. A move needs a value above 30 and resets the counter to
        /// 0, and releasing all directions sets it to 50, so the next press acts at once.
        /// </summary>
        int timeSinceMove = 50;
        /// <summary>
        /// Direction of the logoFade pulse: false while rising, true while falling.
        /// </summary>
        bool wasNorm = false;

        #endregion

        #region Public methods

        /// <summary>
        /// Only fills the menu labels; everything that needs the network session or the graphics
        /// device waits for Initialize.
        /// </summary>
        public LocalPlayer(PlayerIndex pi)
        {
            playerIndex = pi;
            menuObjects_Pause[0] = "Resume";
            menuObjects_Pause[1] = "Settings";
            menuObjects_Pause[2] = "Quit";
            menuObjects_Settings[0] = "Inverted Y-Axis";
            menuObjects_Settings[1] = "Look Sensitivity";
            menuObjects_Settings[2] = "Back";
        }

        /// <summary>
        /// Resets all per-match state and builds the collision models and bots. It reads the game
        /// mode from the session properties, so a network session must already exist.
        /// </summary>
        public void Initialize()
        {
            gameMode = Game1.netCode.networkSession.SessionProperties[(int)NetworkCode.SessionProperty.GameMode].Value;

            jumpInfo = 0.5f;

            cameraLookat = new Vector3(0.0f, 0.0f, 0.0f);

            // SpawnPlayer returns positions for the mode; only the first is used as the start
            // point.
            Vector3[] spawns = Gameplay.spawns.SpawnPlayer(
                gameMode
                );

            cameraRotation = Vector3.Zero;
            cameraReference = new Vector3(0.0f, 0.0f, 1.0f);
            cameraPosition = spawns[0];
            health = 100;
            fadeBlood = 0.0f;
            displayBlood = false;
            // These 1x1 textures are filled with a solid colour in Draw and stretched into
            // full-screen overlays.
            bloodTexture = new Texture2D(Game1.graphics.GraphicsDevice, 1, 1, true, SurfaceFormat.Color);
            pauseTexture = new Texture2D(Game1.graphics.GraphicsDevice, 1, 1, true, SurfaceFormat.Color);

            inventory.Clear();
            kills = 0;
            deaths = 0;
            selectedWeapon = 0;
            drops.Initialize();

            gameOver = false;
            tillGameStart = 0;
            gameStarted = false;
            announcedStart = false;

            playerState = PlayerState.Alive;

            #region Network Variables

            // Closing and recreating the packet streams drops anything left over from a previous
            // match.
            packetReader.Close();
            packetWriter.Close();
            packetReader = new PacketReader();
            packetWriter = new PacketWriter();

            #endregion

            Game1.battleIntro.Play(0.15f, 0f, 0f);

            // Look inversion and hat come from the stats record matching this controller. If
            // playerIndex matches neither controller, the previous values stay.
            if (Controller.playerOne == playerIndex)
            {
                inverted = Game1.playerOneStats.Inverted;
                Hat = Game1.playerOneStats.Hat;
            }
            else if (Controller.playerTwo == playerIndex)
            {
                inverted = Game1.playerTwoStats.Inverted;
                Hat = Game1.playerTwoStats.Hat;
            }

            #region Collision Models

            collisionModels.Clear();
            bullets.Clear();
            // The models are built on a worker thread, but Join blocks until it finishes.
            // Initialize therefore returns with the list complete, and Update never sees it half
            // built.
            Thread t1 = new Thread(AddCollisionModels);
            t1.Start();
            t1.Join();

            #endregion

            #region Bot Settings

            bots.Clear();

            // Bot modes make every gamer friendly and give the local player the assault rifle with
            // slot 1 selected. Mode 2 spawns its bots now and clears all drops. Mode 3 instead
            // starts in an intermission that spawns wave 1 after the countdown.
            if (gameMode == 2)
            {
                foreach (NetworkGamer gamer in Game1.netCode.networkSession.AllGamers)
                {
                    Player player = gamer.Tag as Player;
                    player.isFriendly = true;
                }

                bots = SpawnBots.GetBots(gameMode);

                drops.Clear();

                // playerI is 0 for the first controller and 1 otherwise; the inventory receives it
                // alongside playerIndex.
                int playerI = 0;
                if (playerIndex != Controller.playerOne)
                    playerI = 1;
                inventory.addAssaultRifle(playerI, playerIndex);
                inventory.addAssaultRifle(playerI, playerIndex);
                selectedWeapon = 1;
            }
            else if (gameMode == 3)
            {
                foreach (NetworkGamer gamer in Game1.netCode.networkSession.AllGamers)
                {
                    Player player = gamer.Tag as Player;
                    player.isFriendly = true;
                }

                // Wave 1 is set here. The intermission counter only runs once the 5-second
                // countdown has ended, and the first bots arrive when it passes 20000 ms.
                SpawnBots.waveNumber = 1;
                intermission = true;
                secondsToGameStart = 5;
                int playerI = 0;
                if (playerIndex != Controller.playerOne)
                    playerI = 1;
                inventory.addAssaultRifle(playerI, playerIndex);
                inventory.addAssaultRifle(playerI, playerIndex);
                selectedWeapon = 1;
            }
            else
            {
                foreach (NetworkGamer gamer in Game1.netCode.networkSession.AllGamers)
                {
                    Player player = gamer.Tag as Player;
                    player.isFriendly = false;
                }
            }

            #endregion

            // Sensitivity follows the same per-controller stats record as inversion and hat.
            if (Controller.playerOne == playerIndex)
                sensitivity = Game1.playerOneStats.Sensitivity;
            else if (Controller.playerTwo == playerIndex)
                sensitivity = Game1.playerTwoStats.Sensitivity;

            // Two distinct controllers mean split screen, which uses the smaller Font2.
            if (Controller.playerTwo != Controller.playerOne)
                font = Game1.Font2;
            else
                font = Game1.Font1;
        }

        #region Add Collision Models

        /// <summary>
        /// Builds the arena's static geometry: four floor tiles, a closed ring of wall segments
        /// 45.7 units apart, and, in mode 1 only, towers and large walls. Rotations are given in
        /// degrees and converted in DrawCollisions.
        /// </summary>
        private void AddCollisionModels()
        {
            Model floor = Game1.floor;
            Model signpost = Game1.signpost;
            Model car = Game1.carModel;
            Model teddybear = Game1.tbear;
            Model wall = Game1.wallModel;
            Model towerModel = Game1.towerModel;
            Model bigWallModel = Game1.bigWallModel;

            List<CollisionModel> cms = new List<CollisionModel>();

            #region Floors

            cms.Add(new CollisionModel(floor, new Vector3(0, -2.0f, 0), Vector3.Zero, false, 0.0f));
            // After this first assignment the field refers to the same list as cms. Every later
            // Add is therefore visible through collisionModels, including the obstacles that are
            // not followed by an assignment.
            collisionModels = cms;

            cms.Add(new CollisionModel(floor, new Vector3(257.5f, -2.0f, 0), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(floor, new Vector3(257.5f, -2.0f, 274.5f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(floor, new Vector3(0, -2.0f, 274.5f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            #endregion

            #region Walls

            // First wall line: 12 segments at X = -120, stepping 45.7 in Z from -137.1 to 365.6.
            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, -137.1f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, -91.4f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, -45.7f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 0), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 45.7f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 91.4f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 137.1f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 182.8f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 228.5f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 274.2f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 319.9f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-120, -1.0f, 365.6f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            // Segments along Z = 385 are turned 90 degrees about Y and step 45.7 in X from -105 to
            // 352, giving 11 segments.
            cms.Add(new CollisionModel(wall, new Vector3(-105, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-59.3f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-13.6f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(32.1f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(77.8f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(123.5f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(169.2f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(214.9f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(260.6f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(306.3f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(352f, -1.0f, 385f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            // The line at X = 345 runs back in Z from 370 to -132.7, giving 12 segments.
            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 370f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 324.3f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 278.6f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 232.9f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 187.2f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 141.5f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 95.8f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 50.1f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, 4.4f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, -41.3f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, -87f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(345f, -1.0f, -132.7f), Vector3.Zero, false, 0.0f));
            collisionModels = cms;

            // The line along Z = -125 closes the ring. It steps X from 330 to -127 in 11 segments,
            // rotated like the Z = 385 line.
            cms.Add(new CollisionModel(wall, new Vector3(330f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(284.3f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(238.6f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(192.9f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(147.2f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(101.5f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(55.8f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(10.1f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-35.6f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-81.3f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            cms.Add(new CollisionModel(wall, new Vector3(-127f, -1.0f, -125f), new Vector3(0, 90, 0), false, 0.0f));
            collisionModels = cms;

            #endregion

            // Obstacles exist only in mode 1, so the bot modes play on the open floor inside the
            // walls.
            if (gameMode == 1)
            {
                #region Obstacles

                cms.Add(new CollisionModel(towerModel, new Vector3(67, -1, 155.61f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(towerModel, new Vector3(163.24f, -1, 111.89f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(towerModel, new Vector3(113.46f, -1, 14.47f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(towerModel, new Vector3(-28.31f, -1, 82.28f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(towerModel, new Vector3(225, -1, 230), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(towerModel, new Vector3(48.94f, -1, 278.08f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(bigWallModel, new Vector3(59.48f, -1, 60.07f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(bigWallModel, new Vector3(176.25f, -1, 281.51f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(bigWallModel, new Vector3(38.18f, -1, 209.34f), Vector3.Zero, false, 0.0f));
                cms.Add(new CollisionModel(bigWallModel, new Vector3(218f, -1, 60f), Vector3.Zero, false, 0.0f));

                #endregion
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Per-tick logic for this player. The order matters: bot and countdown state first, then
        /// play or the pause menu, then the network exchange. The exchange comes last so the packet
        /// carries this update's position, health and one-shot events.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // A signed-out controller sends the game back to the splash screen and skips the whole
            // update.
            if (null == Gamer.SignedInGamers[playerIndex])
            {
                Game1.gametype = Game1.GameType.Splash;
                Game1.mainMenu.menuStart = false;
            }
            else
            {
                if (Game1.gamePlay.localPlayers.Count > 1 && !splitScreen)
                {
                    splitScreen = true;
                    font = Game1.Font2;
                }

                // Draw counts frames into frameCounter, and this block rolls the count into
                // frameRate once more than a second has passed. For example, 1.02 s leaves 0.02 s
                // toward the next window.
                elapsedTime += gameTime.ElapsedGameTime;

                if (elapsedTime > TimeSpan.FromSeconds(1))
                {
                    elapsedTime -= TimeSpan.FromSeconds(1);
                    frameRate = frameCounter;
                    frameCounter = 0;
                }

                keyState = Keyboard.GetState();
                gamePad = GamePad.GetState(playerIndex);

                #region Temp Health

                // playerI is 1 only for the second controller in split screen. It indexes
                // LocalGamers for host checks and stops the second instance from also advancing
                // the wave number.
                int playerI = 0;
                if (playerIndex == Controller.playerTwo && Game1.gamePlay.localPlayers.Count > 1)
                    playerI = 1;

                // The displayed health eases toward real health at 0.5 per update, so a drop from
                // 100 to 70 takes 60 updates to show fully.
                if (tempHealth < health)
                    tempHealth += 0.5f;
                if (tempHealth > health)
                    tempHealth -= 0.5f;

                #endregion

                #region Bots

                // In bot modes an empty bot list ends mode 2. In mode 3 it ends the wave instead,
                // which starts an intermission or, after maxWaves, ends the game.
                if (gameMode > 1)
                {
                    if (bots.Count < 1)
                    {
                        if (gameMode == 2)
                        {
                            GameOver();
                        }
                        else
                        {
                            if (!intermission)
                            {
                                // Only the first local player's instance advances the shared wave
                                // number, so split screen does not count a wave twice.
                                if (playerI == 0) SpawnBots.waveNumber++;

                                if (SpawnBots.waveNumber > SpawnBots.maxWaves)
                                    GameOver();
                                else
                                {
                                    intermission = true;
                                    intermissionTime = 0;
                                    Game1.waveComplete.Play();
                                }
                            }
                        }
                    }

                    // For each bot: record its corpse if it is dead, update its AI, and copy in
                    // the position of whoever it chases. The loop also counts dead gamers and, on
                    // the host, assigns new chase targets.
                    foreach (Player bot in bots)
                    {
                        #region Add Dead Bot to Bots

                        // A bot with no health gets a corpse copy lying on its side at Y = -1.
                        // Only the last such bot in the list is held in deadBot for removal after
                        // the loop.
                        if (bot.Health < 1)
                        {
                            Player newPlayer = new Player();
                            newPlayer.playerRot = bot.playerRot;
                            newPlayer.playerRot.Z = MathHelper.ToRadians(90.0f);
                            newPlayer.playerRot.Y = 0;
                            newPlayer.playerPos = bot.playerPos;
                            newPlayer.playerPos.Y = -1;
                            newPlayer.SelectedWeapon = bot.SelectedWeapon;
                            newPlayer.Hat = bot.Hat;
                            newPlayer.Zombie = bot.Zombie;
                            newPlayer.isBoss = bot.isBoss;
                            newPlayer.isDead = true;
                            deadPlayers.Add(newPlayer);
                            bot.isDead = true;
                            deadBot = bot;
                        }

                        #endregion

                        // Update Scary Bots!

                        bot.UpdateZombie();

                        // When this player is the bot's target, the bot's target position and
                        // rotation follow the camera on every update.
                        if (bot.isChasing && bot.currentTargetName == Gamer.SignedInGamers[playerIndex].Gamertag)
                        {
                            bot.ZombieTarget = cameraPosition;
                            bot.currentZombieTRotation = cameraRotation;
                            bot.currentTargetName = Gamer.SignedInGamers[playerIndex].Gamertag;
                        }

                        // Update players.

                        #region Update Players.

                        totalDeadPlayers = (playerState != PlayerState.Dead) ? 0 : 1;

                        // Any exception while reading the session's gamers or their Player tags is
                        // treated as a lost connection. Music stops, the session is disposed, and
                        // the update returns to the splash screen.
                        try
                        {
                            foreach (NetworkGamer networkGamer in
                   Game1.netCode.networkSession.AllGamers)
                            {
                                Player player = networkGamer.Tag as Player;

                                // Remote gamers feed their positions to the bots chasing them and
                                // add to the dead count; the local gamer was already counted from
                                // playerState.
                                if (networkGamer.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                                {

                                    if (bot.isChasing && bot.currentTargetName == networkGamer.Gamertag)
                                    {
                                        bot.ZombieTarget = player.playerPos;
                                        bot.currentZombieTRotation = player.playerRot;
                                    }

                                    if (player.isDead) totalDeadPlayers++;
                                }
                                // Only the host assigns new targets. The first gamer whose sphere
                                // touches an idle bot's target sphere is chosen, and UpdateInput
                                // passes the assignment to the others.
                                if (Game1.netCode.networkSession.LocalGamers[playerI].IsHost)
                                {
                                    if (!bot.isChasing && bot.canChase && targetBotID == "")
                                    {
                                        if (player.bsphere.Intersects(bot.targetSphere))
                                        {
                                            bot.ZombieTarget = player.playerPos;
                                            bot.currentTargetName = networkGamer.Gamertag;
                                            targetBotID = bot.id;
                                            targetBotPos = player.playerPos;
                                            targetBotName = networkGamer.Gamertag;
                                            bot.isChasing = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Player disconnected!

                            if (inGameMusic != null) inGameMusic.Stop();
                            Game1.gametype = Game1.GameType.Splash;
                            isPaused = false;
                            canPause = false;
                            Game1.mainMenu.justPaused = true;
                            if (Game1.netCode.networkSession != null)
                                Game1.netCode.networkSession.Dispose();
                            Game1.netCode.networkSession = null;
                            return;
                        }

                        // If every gamer in the session is dead, the survival game is lost.
                        if (totalDeadPlayers == Game1.netCode.networkSession.AllGamers.Count)
                        {
                            survivalLose = true;
                            GameOver();
                        }

                        #endregion

                        // Update bots.

                        #region Update Bots.

                        if (Game1.netCode.networkSession.LocalGamers[playerI].IsHost)
                        {
                            // The host can also pick itself as a target when its own sphere enters
                            // the bot's target sphere, again only while no assignment is pending
                            // in this update.
                            if (playerSphere.Intersects(bot.targetSphere))
                            {
                                if (!bot.isChasing && bot.canChase && targetBotID == "")
                                {
                                    bot.ZombieTarget = cameraPosition;
                                    bot.currentZombieTRotation = cameraRotation;
                                    bot.currentTargetName = Gamer.SignedInGamers[playerIndex].Gamertag;
                                    targetBotID = bot.id;
                                    targetBotPos = cameraPosition;
                                    targetBotName = bot.currentTargetName;
                                    bot.isChasing = true;
                                }
                            }
                        }

                        // Touching a zombie bot drains 1 health per update and shows blood. Once
                        // health is gone, the bot drops this player as its target, which is
                        // reported once through noTargetBotID.
                        if (bot.Zombie)
                        {
                            if (playerSphere.Intersects(bot.bsphere))
                            {
                                if (health < 1)
                                {
                                    health = 0;

                                    if (bot.currentTargetName == Gamer.SignedInGamers[playerIndex].Gamertag && noTargetBotID == "")
                                    {
                                        bot.isChasing = false;
                                        bot.currentTargetName = "";
                                        noTargetBotID = bot.id;
                                    }
                                }
                                else
                                {
                                    health -= 1;
                                    displayBlood = true;
                                    fadeBlood = 0.8f;
                                }
                            }
                        }
                        #endregion
                    }

                    #region deadBots

                    // Removal happens after the loop because the bot list cannot change while it
                    // is being enumerated. The id is kept for the next packet.
                    if (deadBot != null)
                    {
                        deadBotID = deadBot.id;
                        bots.Remove(deadBot);
                        deadBot = null;
                    }

                    #endregion
                }

                #endregion

                #region Countdown

                // The countdown works in whole seconds by integer division, so 19999 ms still
                // counts as second 19. The static sound flags on gamePlay stop two local players
                // from playing the same announcement twice.
                if (!gameStarted)
                {
                    tillGameStart += gameTime.ElapsedGameTime.Milliseconds;

                    if ((tillGameStart / 1000) >= secondsToGameStart)
                    {
                        gameStarted = true;

                        if (!Game1.gamePlay.sound_fight_played)
                        {
                            Game1.announcement_fight.Play();
                            Game1.gamePlay.sound_fight_played = true;
                        }
                    }

                    // Mid-countdown announcements fire when the second counter equals 2 and 17.
                    // With mode 3's 5-second countdown only the first check can be reached, and
                    // the clip at 2 plays only in mode 1.
                    if ((tillGameStart / 1000) == 2)
                    {
                        if (!Game1.gamePlay.sound_dm_played)
                        {
                            if (gameMode == 1) Game1.announcement_deathmatch.Play();
                            Game1.gamePlay.sound_dm_played = true;
                        }
                    }

                    if ((tillGameStart / 1000) == 17)
                    {
                        if (!Game1.gamePlay.sound_321_played)
                        {
                            Game1.announcement_321.Play();
                            Game1.gamePlay.sound_321_played = true;
                        }
                    }
                }

                #endregion

                #region Max dead players

                // Removes one corpse per update, so a burst of deaths is trimmed over several
                // updates.
                if (deadPlayers.Count > ((gameMode > 1) ? 20 : 4))
                    deadPlayers.RemoveAt(0);

                #endregion

                #region Start Delay

                if (startDelay < 2000)
                    startDelay += gameTime.ElapsedGameTime.Milliseconds;

                #endregion

                #region In game

                // Play time and the wave intermission advance only while the match is running. At
                // 20000 ms of intermission, a new set of bots replaces the list.
                if (!gameOver && gameStarted)
                {
                    timeInGame += gameTime.ElapsedGameTime.Milliseconds;

                    #region Intermission

                    if (intermission)
                    {
                        intermissionTime += gameTime.ElapsedGameTime.Milliseconds;

                        if (intermissionTime > 20000)
                        {
                            intermission = false;
                            bots = SpawnBots.GetBots(gameMode);
                        }
                    }

                    #endregion
                }

                #endregion

                #region Music In Game

                // In-game music starts once after more than 10 s of play; the shared flag keeps
                // split screen to a single instance.
                if ((timeInGame / 1000) > 10 && !Game1.gamePlay.inGameMusicPlayed)
                {
                    inGameMusic = Game1.inGameMusic.CreateInstance();
                    inGameMusic.Volume = 0.5f;
                    inGameMusic.Play();
                    Game1.gamePlay.inGameMusicPlayed = true;
                }

                #endregion

                #region Sound Count

                // Disposes the oldest positional gunshot once more than 50 are held, one per
                // update.
                if (soundEffectList.Count > 50)
                {
                    soundEffectList[0].Dispose();
                    soundEffectList.RemoveAt(0);
                }

                #endregion

                #region Game Over

                // After game over, once 20 s have passed, the host ends the session's game and
                // returns to the menu song. The Playing check makes that happen once. Vibration is
                // cleared on every update in the meantime.
                if (gameOver)
                {
                    if (gameOverCount > 20000)
                    {
                        if (Game1.netCode.networkSession.IsHost &&
                            Game1.netCode.networkSession.SessionState == NetworkSessionState.Playing)
                        {
                            Game1.netCode.networkSession.EndGame();
                            Game1.netCode.networkSession.Update();
                            MediaPlayer.Play(Game1.mainMenuSong);
                        }
                    }

                    GamePad.SetVibration(playerIndex, 0.0f, 0.0f);

                    gameOverCount += gameTime.ElapsedGameTime.Milliseconds;
                }

                #endregion

                // Pausing

                #region Pause

                if (keyState.IsKeyUp(Keys.Escape) && gamePad.IsButtonUp(Buttons.Start))
                    canPause = true;

                // Play runs only when the game is unpaused and the countdown is over; otherwise
                // the pause menu below takes over.
                if (!isPaused && gameStarted)
                {
                    #region Drops

                    drops.Update(gameTime);

                    #endregion

                    #region Bullets

                    Game1.eventLog.Update(gameTime);

                    // The footstep timers tick once per update that carries the accumulator past
                    // 10 ms, not once per 10 ms. At about 16 ms per update, they tick on every
                    // update.
                    milliseconds += gameTime.ElapsedGameTime.Milliseconds;

                    // 10 miliseconds.
                    if (milliseconds > 10)
                    {
                        walkingTimer++;
                        runningTimer++;
                        milliseconds = 0;
                    }

                    UpdateBullets();

                    #endregion

                    #region Weapons

                    if (!gameOver) // Prevents guns from moving after the game is over
                    {
                        inventory.Update(gameTime, selectedWeapon, isWalking);
                    }

                    #endregion

                    #region Spawn Check

                    // Alive players move and are checked for death; dead players only update the
                    // Dead screen object.
                    if (playerState == PlayerState.Alive)
                    {
                        #region Movements

                        if (!gameOver) Movements();

                        #endregion

                        // Player health.
                        if (health <= 0)
                        {
                            // Die.
                            dead = new Dead();
                            // On death the Dead object starts and the camera is laid on its side
                            // at Y = -1. A kill message is logged by the first controller only and
                            // queued for the network. A corpse and a drop of the held weapon, 5
                            // units along +Z, are added, and the inventory is emptied.
                            dead.Initialize(playerI, gameMode);
                            playerState = PlayerState.Dead;
                            cameraRotation.Z = MathHelper.ToRadians(90.0f);
                            cameraRotation.Y = 0;
                            cameraPosition.Y = -1;

                            // An empty killer means no received hit brought health to zero, so the
                            // message names a bot.
                            string killerString = (killer == "") ? "A bot" : killer;
                            killString = killerString + " killed " + Gamer.SignedInGamers[playerIndex].Gamertag;
                            if (playerIndex == Controller.playerOne)
                                Game1.eventLog.addString(killString);
                            killer = "";

                            Player newPlayer = new Player();
                            newPlayer.playerPos = cameraPosition;
                            newPlayer.playerRot = cameraRotation;
                            newPlayer.selectedWeapon = selectedWeapon;
                            newPlayer.Hat = Hat;
                            deadPlayers.Add(newPlayer);

                            drops.Add(selectedWeapon, newPlayer.playerPos + new Vector3(0, 0, 5));

                            inventory.Clear();

                            deaths++;

                            GamePad.SetVibration(playerIndex, 0.0f, 0.0f);
                        }
                    }
                    else if (playerState == PlayerState.Dead)
                    {
                        dead.Update(gameTime);
                    }

                    #endregion
                }
                else if (isPaused)
                {
                    // Pause menu input. timeSinceMove is kept bounded, a held direction repeats
                    // only after 30 updates, and releasing all directions makes the next press act
                    // at once.
                    if (timeSinceMove > 500) timeSinceMove = 40;

                    bool upDownReleased = keyState.IsKeyUp(Keys.Up) && keyState.IsKeyUp(Keys.Down) && gamePad.ThumbSticks.Left.Y < 0.1f && gamePad.ThumbSticks.Left.Y > -0.1f;
                    bool dPadReleased = gamePad.DPad.Down != ButtonState.Pressed && gamePad.DPad.Up != ButtonState.Pressed;

                    if (upDownReleased && dPadReleased)
                    {
                        timeSinceMove = 50;
                    }

                    timeSinceMove++;

                    // Pulse for the selected item's alpha. It rises by 5 until above 240, then
                    // falls by 5 until below 100; in one update it can rise to 245 and drop
                    // straight back to 240.
                    if (logoFade < 255 && !wasNorm) logoFade += 5f;
                    if (logoFade > 240) wasNorm = true;
                    if (logoFade > 0 && wasNorm) logoFade -= 5f;
                    if (logoFade < 100) wasNorm = false;

                    // The down check and the wrap check run in sequence. The first resets
                    // timeSinceMove, so the wrap cannot also fire in the same update. Down at the
                    // last item wraps to 0, and up at the first wraps to the last.
                    if ((keyState.IsKeyDown(Keys.Down) || (gamePad.ThumbSticks.Left.Y < -0.1f || gamePad.DPad.Down == ButtonState.Pressed))
                        && selectedMenuObject < menuObjects.Count() - 1
                        && timeSinceMove > 30)
                    {
                        selectedMenuObject += 1;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    };

                    if ((keyState.IsKeyDown(Keys.Down) || (gamePad.ThumbSticks.Left.Y < -0.1f || gamePad.DPad.Down == ButtonState.Pressed))
                        && selectedMenuObject == menuObjects.Count() - 1
                        && timeSinceMove > 30)
                    {
                        selectedMenuObject = 0;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    };

                    if ((keyState.IsKeyDown(Keys.Up) || (gamePad.ThumbSticks.Left.Y > 0.1f || gamePad.DPad.Up == ButtonState.Pressed))
                        && selectedMenuObject > 0
                        && timeSinceMove > 30)
                    {
                        selectedMenuObject -= 1;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    };

                    if ((keyState.IsKeyDown(Keys.Up) || (gamePad.ThumbSticks.Left.Y > 0.1f || gamePad.DPad.Up == ButtonState.Pressed))
                        && selectedMenuObject == 0
                        && timeSinceMove > 30)
                    {
                        selectedMenuObject = menuObjects.Count() - 1;
                        timeSinceMove = 0;
                        Game1.menuItemChange.Play();
                    };

                    // Main pause page: Enter or A acts on Resume, Settings or Quit, and Escape or
                    // Start also resumes. Resuming recentres the mouse so the next look delta
                    // starts from zero.
                    if (topMenu == "")
                    {
                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.IsButtonDown(Buttons.A)) && pauseCanMove)
                        {
                            pauseCanMove = false;

                            if (selectedMenuObject == 0) // Resume
                            {
                                isPaused = false;
                                canPause = false;
                                Mouse.SetPosition((int)Game1.centerScreen.X, (int)Game1.centerScreen.Y);
                            }
                            else if (selectedMenuObject == 1) // Settings
                            {
                                topMenu = "Settings";
                                menuObjects = menuObjects_Settings;
                                selectedMenuObject = 0;
                                // Returning here skips the rest of Update, including the network
                                // exchange, for this update.
                                return;
                            }
                            else if (selectedMenuObject == 2) // Quit
                            {
                                // Quit stops the music, disposes the session, clears the field and
                                // returns to the splash screen at once.
                                if (inGameMusic != null) inGameMusic.Stop();
                                Game1.gametype = Game1.GameType.Splash;
                                Game1.netCode.networkSession.Dispose();
                                Game1.netCode.networkSession = null;
                                isPaused = false;
                                canPause = false;
                                Game1.mainMenu.justPaused = true;
                                return;
                            }
                        }

                        if ((keyState.IsKeyDown(Keys.Escape) || gamePad.IsButtonDown(Buttons.Start)) && canPause)
                        {
                            isPaused = false;
                            canPause = false;
                            Mouse.SetPosition((int)Game1.centerScreen.X, (int)Game1.centerScreen.Y);
                        }

                        if (keyState.IsKeyUp(Keys.Enter) && gamePad.Buttons.A == ButtonState.Released) pauseCanMove = true;
                    }

                    // Settings page: Enter or A toggles inversion or steps sensitivity. Back, or
                    // Escape or B, saves the stats and returns to the main page with Settings
                    // highlighted.
                    if (topMenu == "Settings")
                    {
                        if (ps == null)
                        {
                            if (playerIndex == Controller.playerOne)
                                ps = Game1.playerOneStats;
                            else
                                ps = Game1.playerTwoStats;
                        }

                        // The labels are rebuilt every update from the stats record, so they
                        // always match the current values.
                        menuObjects_Settings[0] = "Inverted Y-Axis : " + ((ps.Inverted) ? "Yes" : "No");
                        menuObjects_Settings[1] = "Look Sensitivity : " + ps.Sensitivity.ToString();

                        // Invert

                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed)
                            && selectedMenuObject == 0 && pauseCanMove)
                        {
                            if (ps.Inverted)
                            {
                                menuObjects_Settings[0] = "Inverted Y-Axis : No";
                                ps.Inverted = false;
                            }
                            else
                            {
                                menuObjects_Settings[0] = "Inverted Y-Axis : Yes";
                                ps.Inverted = true;
                            }

                            pauseCanMove = false;
                            // The local copy is updated too, because Movements reads inverted
                            // rather than the stats record.
                            inverted = ps.Inverted;
                            Game1.menuItemSelect.Play();
                        }

                        // Sensitivity

                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed)
                            && selectedMenuObject == 1 && pauseCanMove)
                        {
                            // Sensitivity steps by 0.1 up to 2.0 and then wraps to 0.1. Rounding
                            // to one decimal keeps repeated float additions showing as a clean
                            // one-decimal value.
                            ps.Sensitivity += 0.1f;
                            if (ps.Sensitivity > 2.0f) ps.Sensitivity = 0.1f;
                            ps.Sensitivity = (float)Math.Round(ps.Sensitivity, 1);
                            sensitivity = ps.Sensitivity;
                            pauseCanMove = false;
                            Game1.menuItemSelect.Play();
                        }

                        // Back

                        if ((keyState.IsKeyDown(Keys.Enter) || gamePad.Buttons.A == ButtonState.Pressed)
                            && selectedMenuObject == 2)
                        {
                            // Back saves the settings, returns to the main page with Settings
                            // highlighted and exits this update.
                            ps.Save();
                            topMenu = "";
                            selectedMenuObject = 1;
                            menuObjects = menuObjects_Pause;
                            pauseCanMove = false;
                            Game1.menuItemSelect.Play();
                            return;
                        }

                        if (keyState.IsKeyUp(Keys.Enter) && gamePad.Buttons.A == ButtonState.Released) pauseCanMove = true;

                        if ((keyState.IsKeyDown(Keys.Escape) || gamePad.Buttons.B == ButtonState.Pressed)
                            && pauseCanMove)
                        {
                            // Escape or B also saves and leaves. Clearing canPause stops the same
                            // press from also closing the pause menu on the next update.
                            ps.Save();
                            topMenu = "";
                            selectedMenuObject = 1;
                            menuObjects = menuObjects_Pause;
                            Game1.menuItemSelect.Play();
                            pauseCanMove = false;
                            canPause = false;
                        }
                    }
                }

                #endregion

                #region Update Network Player

                // The signed-in gamer's Tag holds this player's network Player object, which is
                // passed on to the exchange.
                Player networkPlayer = Gamer.SignedInGamers[playerIndex].Tag as Player;

                #endregion

                // The network exchange runs only while a session exists; quitting above can null
                // it.
                if (Game1.netCode.networkSession != null)
                {
                    HandleGameplayInput(networkPlayer, gameTime);
                }
            }
        }

        #endregion

        #region Map Collissions

        /// <summary>
        /// Returns false if a sphere of the player's radius centred at the given point touches any
        /// bounding box of any collision model, and stops at the first hit; otherwise it returns
        /// true. The hit model's debug colour turns red, and models tested before it are set to
        /// white. The parameter hides the field of the same name.
        /// </summary>
        bool BoundsCheck3D(Vector3 cameraPosition)
        {
            // Create a bounding ragion for the camera.
            BoundingSphere camSphere = playerSphere;
            // BoundingSphere is a struct, so this moves only the local copy, not playerSphere.
            camSphere.Center = cameraPosition;

            // Check the bounds of each of the collision models. If any of
            // them intersect the camera, we'll return false from this method.
            for (int j = 0; j < collisionModels.Count; j++)
            {
                foreach (BoundingBox boundingBox in collisionModels[j].GetBounding)
                {
                    if (boundingBox.Intersects(camSphere))
                    {
                        collisionModels[j].DebugColor = Color.Red;
                        return false;
                    }
                    else
                    {
                        collisionModels[j].DebugColor = Color.White;
                    }
                }
            }

            return true;
        }

        #endregion

        #region Movements

        /// <summary>
        /// Per-tick controls for an alive player: footstep sounds, walking and running flags, and
        /// movement with per-axis collision. It also handles jumping, weapon switching, mouse and
        /// right-stick look, P damage and the pause toggle.
        /// </summary>
        public void Movements()
        {
            #region Guide Visible
            // Guide visible
            if (Guide.IsVisible)
            {
                guideVisible = true;
                return;
            }
            else
            {
                if (Guide.IsVisible == false && guideVisible)
                {
                    guideVisible = false;
                    Mouse.SetPosition((int)Game1.centerScreen.X, (int)Game1.centerScreen.Y);
                }
            }

            #endregion

            int soundPlayTimer;

            #region Sounds

            // Footstep sounds play when the update-count timer passes 15 while running or 20 while
            // walking, and no steps play mid-jump. isWalking and isRunning still hold the previous
            // call's values here, because they are set later in this method.
            if (isJumping)
            {
            }
            else if (isRunning && isWalking)
            {
                soundPlayTimer = 15;

                if (runningTimer > soundPlayTimer)
                {
                    Game1.runSound.Play();
                    runningTimer = 0;
                }
            }
            else if (isWalking)
            {
                soundPlayTimer = 20;

                if (walkingTimer > soundPlayTimer)
                {
                    Game1.walkSound.Play();
                    walkingTimer = 0;
                }
            }

            #endregion

            // Player bits.

            #region isRunning

            if (!keyState.IsKeyDown(Keys.LeftShift) || gamePad.Buttons.LeftShoulder != ButtonState.Pressed)
            {
                isRunning = false;
            }

            #endregion

            #region isWalking

            if (!keyState.IsKeyDown(Keys.W) || !keyState.IsKeyDown(Keys.A) || !keyState.IsKeyDown(Keys.S) || !keyState.IsKeyDown(Keys.D))
            {
                isWalking = false;
            }

            if (gamePad.ThumbSticks.Left.Y < 0.1f && gamePad.ThumbSticks.Left.Y > -0.1f && gamePad.ThumbSticks.Left.X < 0.1f && gamePad.ThumbSticks.Left.X > -0.1f)
            {
                isWalking = false;
            }

            #endregion

            // Camera reference

            #region Camera Reference

            Matrix rotationMatrix = Matrix.CreateRotationY(cameraRotation.Y);
            // The forward step is cameraReference (0,0,1) turned by yaw only.
            Vector3 transformedReference = Vector3.Transform(cameraReference, rotationMatrix);

            // Running doubles the forward vector; strafing instead reads isRunning and doubles its
            // own step.
            if (keyState.IsKeyDown(Keys.LeftShift) || gamePad.Buttons.LeftShoulder == ButtonState.Pressed)
            {
                // Running

                transformedReference *= 2;
                isRunning = true;
            }

            // Forward

            if (keyState.IsKeyDown(Keys.W))
            {
                // Each axis moves and is tested separately, so a wall that blocks Z still lets X
                // slide along it. The test point is one more full step beyond the already moved
                // position. A walking step is 1/3 unit per update, 2/3 when running.
                cameraPosition.Z += (transformedReference / 3f).Z;
                bool canMove = BoundsCheck3D(cameraPosition + transformedReference / 3f);
                if (!canMove)
                    cameraPosition.Z -= (transformedReference / 3f).Z;

                cameraPosition.X += (transformedReference / 3f).X;
                canMove = BoundsCheck3D(cameraPosition + transformedReference / 3f);
                if (!canMove)
                    cameraPosition.X -= (transformedReference / 3f).X;

                isWalking = true;
            }

            // The stick scales the same step by its deflection; for example, Y = 0.5 walks 1/6
            // unit per update.
            if (gamePad.ThumbSticks.Left.Y > 0.1f)
            {
                cameraPosition.Z += (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).Z;
                bool canMove = BoundsCheck3D(cameraPosition + transformedReference / 3f * gamePad.ThumbSticks.Left.Y);
                if (!canMove)
                    cameraPosition.Z -= (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).Z;

                cameraPosition.X += (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).X;
                canMove = BoundsCheck3D(cameraPosition + transformedReference / 3f * gamePad.ThumbSticks.Left.Y);
                if (!canMove)
                    cameraPosition.X -= (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).X;

                isWalking = true;
            }

            // Backward

            if (keyState.IsKeyDown(Keys.S))
            {
                // Backward subtracts the same step and tests one step further back.
                cameraPosition.Z -= (transformedReference / 3f).Z;
                bool canMove = BoundsCheck3D(cameraPosition - transformedReference / 3f);
                if (!canMove)
                    cameraPosition.Z += (transformedReference / 3f).Z;

                cameraPosition.X -= (transformedReference / 3f).X;
                canMove = BoundsCheck3D(cameraPosition - transformedReference / 3f);
                if (!canMove)
                    cameraPosition.X += (transformedReference / 3f).X;

                isWalking = true;
            }

            // Multiplying the negative stick Y into the forward step gives backward motion scaled
            // by deflection, without a separate subtraction.
            if (gamePad.ThumbSticks.Left.Y < -0.1f)
            {
                cameraPosition.Z += (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).Z;
                bool canMove = BoundsCheck3D(cameraPosition + transformedReference / 3f * gamePad.ThumbSticks.Left.Y);
                if (!canMove)
                    cameraPosition.Z -= (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).Z;

                cameraPosition.X += (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).X;
                canMove = BoundsCheck3D(cameraPosition + transformedReference / 3f * gamePad.ThumbSticks.Left.Y);
                if (!canMove)
                    cameraPosition.X -= (transformedReference / 3f * gamePad.ThumbSticks.Left.Y).X;

                isWalking = true;
            }

            // Strafe Left

            if (keyState.IsKeyDown(Keys.A))
            {
                // Strafe steps are 0.2 along local X, or 0.4 while running, turned by yaw. A and
                // stick-left use +X; D and stick-right use -X.
                rotationMatrix = Matrix.CreateRotationY(cameraRotation.Y);
                transformedReference = new Vector3(0.2f, 0, 0);

                if (isRunning)
                    transformedReference.X *= 2;

                transformedReference = Vector3.Transform(transformedReference, rotationMatrix);

                cameraPosition.Z += transformedReference.Z;
                bool canMove = BoundsCheck3D(cameraPosition + transformedReference);
                if (!canMove)
                    cameraPosition.Z -= transformedReference.Z;

                cameraPosition.X += transformedReference.X;
                canMove = BoundsCheck3D(cameraPosition + transformedReference);
                if (!canMove)
                    cameraPosition.X -= transformedReference.X;

                isWalking = true;
            }

            if (gamePad.ThumbSticks.Left.X < -0.1f)
            {
                rotationMatrix = Matrix.CreateRotationY(cameraRotation.Y);
                transformedReference = new Vector3(0.2f, 0, 0);

                if (isRunning)
                    transformedReference.X *= 2;

                transformedReference = Vector3.Transform(transformedReference, rotationMatrix);

                // Negating the negative stick X turns the deflection into a positive scale for the
                // same +X strafe vector.
                cameraPosition.Z += (transformedReference * -gamePad.ThumbSticks.Left.X).Z;
                bool canMove = BoundsCheck3D(cameraPosition + transformedReference * -gamePad.ThumbSticks.Left.X);
                if (!canMove)
                    cameraPosition.Z -= (transformedReference * -gamePad.ThumbSticks.Left.X).Z;

                cameraPosition.X += (transformedReference * -gamePad.ThumbSticks.Left.X).X;
                canMove = BoundsCheck3D(cameraPosition + transformedReference * -gamePad.ThumbSticks.Left.X);
                if (!canMove)
                    cameraPosition.X -= (transformedReference * -gamePad.ThumbSticks.Left.X).X;

                isWalking = true;
            }

            // Strafe Right

            if (keyState.IsKeyDown(Keys.D))
            {
                rotationMatrix = Matrix.CreateRotationY(cameraRotation.Y);
                transformedReference = new Vector3(-0.2f, 0, 0);

                if (isRunning)
                    transformedReference.X *= 2;

                transformedReference = Vector3.Transform(transformedReference, rotationMatrix);

                cameraPosition.Z += transformedReference.Z;
                bool canMove = BoundsCheck3D(cameraPosition + transformedReference);
                if (!canMove)
                    cameraPosition.Z -= transformedReference.Z;

                cameraPosition.X += transformedReference.X;
                canMove = BoundsCheck3D(cameraPosition + transformedReference);
                if (!canMove)
                    cameraPosition.X -= transformedReference.X;

                isWalking = true;
            }

            if (gamePad.ThumbSticks.Left.X > 0.1f)
            {
                rotationMatrix = Matrix.CreateRotationY(cameraRotation.Y);
                transformedReference = new Vector3(-0.2f, 0, 0);

                if (isRunning)
                    transformedReference.X *= 2;

                transformedReference = Vector3.Transform(transformedReference, rotationMatrix);

                cameraPosition.Z += (transformedReference * gamePad.ThumbSticks.Left.X).Z;
                bool canMove = BoundsCheck3D(cameraPosition + transformedReference * gamePad.ThumbSticks.Left.X);
                if (!canMove)
                    cameraPosition.Z -= (transformedReference * gamePad.ThumbSticks.Left.X).Z;

                cameraPosition.X += (transformedReference * gamePad.ThumbSticks.Left.X).X;
                canMove = BoundsCheck3D(cameraPosition + transformedReference * gamePad.ThumbSticks.Left.X);
                if (!canMove)
                    cameraPosition.X -= (transformedReference * gamePad.ThumbSticks.Left.X).X;

                isWalking = true;
            }

            #endregion

            #region Up/Down

            // Up/Down

            if ((keyState.IsKeyDown(Keys.Space) || gamePad.IsButtonDown(Buttons.A)) && !goUpwards && upwards == 0.0f)
            {
                // A jump starts only from the ground, with upwards at exactly 0, and only while
                // not already rising. With jumpInfo starting at 0.5 and dropping 0.03 per update,
                // upwards peaks near 4.4 after 17 updates. jumpInfo then turns negative, so the
                // rising branch carries upwards down until it falls below 0 around the 35th
                // update. At that point it is clamped, jumpInfo is restored and the landing sound
                // plays.
                goUpwards = true;
                upwards = 0.0f;
                isJumping = true;
                Game1.jumpSound.Play();
            }

            if (goUpwards == true)
            {
                upwards += jumpInfo;
                jumpInfo -= 0.03f;
            }

            if (goUpwards && upwards > 10.0f)
            {
                goUpwards = false;
            }

            if (goUpwards == false && upwards > 0)
            {
                upwards -= jumpInfo;
                jumpInfo += 0.03f;
            }

            if (upwards < 0.0f)
            {
                upwards = 0.0f;
                jumpInfo = 0.5f;
                goUpwards = false;
                Game1.jumpLandSound.Play();
                isJumping = false;
            }

            #endregion

            #region Weapon Switch Controls

            // Weapon Switch Controls.

            MouseState ms = Mouse.GetState();

            // Scroll up or D-pad right asks the inventory for the next weapon; scroll down or
            // D-pad left asks for the previous one. Both paths need canSwitchWeapons, which a held
            // D-pad direction keeps false.
            if (canSwitchWeapons && (ms.ScrollWheelValue > prevWheel || gamePad.DPad.Right == ButtonState.Pressed))
            {
                selectedWeapon = inventory.getSwitchWeapon(selectedWeapon, true);
                canSwitchWeapons = false;
            }
            else if (canSwitchWeapons && (ms.ScrollWheelValue < prevWheel || gamePad.DPad.Left == ButtonState.Pressed))
            {
                selectedWeapon = inventory.getSwitchWeapon(selectedWeapon, false);
                canSwitchWeapons = false;
            }

            prevWheel = ms.ScrollWheelValue;

            if (gamePad.DPad.Right == ButtonState.Released
                && gamePad.DPad.Left == ButtonState.Released) canSwitchWeapons = true;

            #endregion

            #region Mouse Navigation

            // Navigation

            int mouseX = ms.X;
            int mouseY = ms.Y;

            // Yaw: the mouse turns 1 radian per 300 pixels of travel from screen centre. The right
            // stick turns 0.05 radians per update at full deflection and sensitivity 1. Both terms
            // apply in whichever branch fires, so mouse and stick add together.
            if (mouseX < mousePositionX || gamePad.ThumbSticks.Right.X < -0.1f)
            {
                cameraRotation.Y += ((float)(mousePositionX - mouseX) / 300f);
                cameraRotation.Y += ((gamePad.ThumbSticks.Right.X / 20f) * -1f) * sensitivity;
            }

            if (mouseX > mousePositionX || gamePad.ThumbSticks.Right.X > 0.1f)
            {
                cameraRotation.Y -= ((float)(mouseX - mousePositionX) / 300f);
                cameraRotation.Y -= (gamePad.ThumbSticks.Right.X / 20f) * sensitivity;
            }

            #endregion

            #region Max X Rot

            // Pitch is clamped to ±60 degrees before this update's change is applied. The changes
            // below apply only while pitch is inside ±50 degrees, so one update can pass 50
            // slightly until the clamp next runs.
            if (cameraRotation.X > MathHelper.ToRadians(60.0f)) cameraRotation.X = MathHelper.ToRadians(60.0f);
            if (cameraRotation.X < MathHelper.ToRadians(-60.0f)) cameraRotation.X = MathHelper.ToRadians(-60.0f);

            #endregion

            if (mouseY > mousePositionY)
                if (cameraRotation.X < MathHelper.ToRadians(50f))
                    cameraRotation.X -= ((float)(mousePositionY - mouseY) / 300f);

            // With inversion off, pushing the stick down increases cameraRotation.X and pushing it
            // up decreases it. Inversion swaps the sign and the 50-degree limit that is checked.
            if (gamePad.ThumbSticks.Right.Y < -0.1f)
            {
                if (!inverted)
                {
                    if (cameraRotation.X < MathHelper.ToRadians(50.0f))
                        cameraRotation.X -= (gamePad.ThumbSticks.Right.Y / 20f) * sensitivity;
                }
                else
                {
                    if (cameraRotation.X > MathHelper.ToRadians(-50.0f))
                        cameraRotation.X -= (gamePad.ThumbSticks.Right.Y / 20f) * -1f * sensitivity;
                }
            }

            if (mouseY < mousePositionY)
                if (cameraRotation.X > MathHelper.ToRadians(-50f))
                    cameraRotation.X += ((float)(mouseY - mousePositionY) / 300f);

            if (gamePad.ThumbSticks.Right.Y > 0.1f)
            {
                if (!inverted)
                {
                    if (cameraRotation.X > MathHelper.ToRadians(-50.0f))
                        cameraRotation.X += (gamePad.ThumbSticks.Right.Y / 20f) * -1f * sensitivity;
                }
                else
                {
                    if (cameraRotation.X < MathHelper.ToRadians(50.0f))
                        cameraRotation.X += (gamePad.ThumbSticks.Right.Y / 20f) * sensitivity;
                }
            }

            // The cursor is pinned to screen centre every update, so the next delta measures only
            // the motion since this call.
            mousePositionX = (int)Game1.centerScreen.X;
            mousePositionY = (int)Game1.centerScreen.Y;

            // Reset.
            Mouse.SetPosition(mousePositionX, mousePositionY);
            // The rotation is zeroed on the very first Movements call only; check stays 1
            // afterwards, and Initialize does not reset it.
            if (check == 0)
            {
                cameraRotation = new Vector3(0, 0, 0);
                check = 1;
            }

            // Holding P drains one health per update and shows the blood overlay, the same as
            // zombie contact.
            if (keyState.IsKeyDown(Keys.P))
            {
                health -= 1;
                displayBlood = true;
                fadeBlood = 0.8f;
            }

            // Pausing switches the menu to the pause list. canPause must be re-armed by releasing
            // Escape and Start before the same key can resume.
            if ((keyState.IsKeyDown(Keys.Escape) || gamePad.IsButtonDown(Buttons.Start)) && !isPaused && canPause)
            {
                isPaused = true;
                menuObjects = menuObjects_Pause;
                canPause = false;
            }
        }

        #endregion

        /// <summary>
        /// Advances every bullet in the list; expired bullets are removed in Draw, not here.
        /// </summary>
        public void UpdateBullets()
        {
            foreach (Bullet b in bullets)
                b.UpdateBullets();
        }

        #region Draw

        /// <summary>
        /// Renders the 3D scene with each model's "NormalDepth" technique, from the eye position
        /// (camera plus jump height). It draws the arena, drops, held weapon, bullets, other living
        /// gamers, corpses and bots.
        /// </summary>
        public void DrawNormal(GameTime gameTime,
                         SpriteBatch spriteBatch,
                         int viewWidth, int viewHeight,
                         GraphicsDevice gd,
                         SpriteFont Font1,
                         Model playerModel,
                         float nearDistance,
                         float farDistance,
                         Matrix proj,
                         int viewX,
                         int viewY)
        {
            if (null == Gamer.SignedInGamers[playerIndex])
            {
                Game1.gametype = Game1.GameType.Splash;
                Game1.mainMenu.menuStart = false;
            }
            else
            {
                Vector3 playerCameraPos = cameraPosition + new Vector3(0, upwards, 0);
                // Unlike the other passes, this one places the player sphere 1.5 below eye height.
                playerSphere.Center = playerCameraPos;
                playerSphere.Center.Y -= 1.5f;

                // The view direction is cameraReference pitched by X and then yawed by Y. The Z
                // rotation set on death does not affect the view.
                Matrix rotationMatrix = Matrix.CreateRotationX(cameraRotation.X) * Matrix.CreateRotationY(cameraRotation.Y);
                Vector3 transformedReference = Vector3.Transform(cameraReference, rotationMatrix);
                cameraLookat = playerCameraPos + transformedReference;
                Matrix view = Matrix.CreateLookAt(playerCameraPos, cameraLookat, new Vector3(0, 1, 0));

                DrawCollisions(view, proj, "NormalDepth");

                #region Drops

                drops.Draw(playerCameraPos, cameraRotation,
                    cameraLookat,
                    (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                    fov,
                    nearDistance,
                    farDistance,
                    "NormalDepth",
                    proj);

                #endregion

                #region Weapons

                inventory.Draw(playerCameraPos, cameraRotation,
                    cameraLookat,
                    (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                    fov,
                    nearDistance,
                    farDistance,
                    selectedWeapon,
                    "NormalDepth");

                #endregion

                #region Bullet Decal

                foreach (Bullet b in bullets)
                {
                    // Bullets past 200 counter steps are marked here. Only the last marked one is
                    // held, and Draw removes it, so at most one bullet leaves the list per frame.
                    if (b.Counter > 200)
                    {
                        removeBullet = b;
                    }

                    b.Draw(gameTime, playerCameraPos, view, cameraRotation,
                        cameraLookat,
                        fov,
                        nearDistance,
                        farDistance,
                        proj,
                        "NormalDepth");
                }

                #endregion

                // Draw other players

                #region Draw Warriors.

                foreach (NetworkGamer networkGamer in
                   Game1.netCode.networkSession.AllGamers)
                {
                    Player player = networkGamer.Tag as Player;

                    // The local gamer is skipped because the camera is its view. Dead gamers are
                    // drawn from deadPlayers instead.
                    if (networkGamer.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                    {
                        if (!player.isDead)
                            player.Draw(playerModel, playerCameraPos, cameraRotation,
                            cameraLookat,
                            (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                            fov,
                            nearDistance,
                            farDistance,
                            player,
                            "NormalDepth",
                            proj);
                    }
                }

                foreach (Player player in deadPlayers)
                {
                    player.Draw(playerModel, playerCameraPos, cameraRotation,
                        cameraLookat,
                        (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                        fov,
                        nearDistance,
                        farDistance,
                        player,
                        "NormalDepth",
                        proj);
                }

                foreach (Player player in bots)
                {
                    player.Draw(playerModel, playerCameraPos, cameraRotation,
                        cameraLookat,
                        (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                        fov,
                        nearDistance,
                        farDistance,
                        player,
                        "NormalDepth",
                        proj);
                }

                #endregion
            }
        }

        /// <summary>
        /// Same pass as DrawNormal, using the "Toon" technique. Corpses and bots here take their
        /// aspect ratio from the view size, while the rest use the viewport.
        /// </summary>
        public void DrawToon(GameTime gameTime,
                         SpriteBatch spriteBatch,
                         int viewWidth, int viewHeight,
                         GraphicsDevice gd,
                         SpriteFont Font1,
                         Model playerModel,
                         float nearDistance,
                         float farDistance,
                         Matrix proj,
                         int viewX,
                         int viewY)
        {
            if (null == Gamer.SignedInGamers[playerIndex])
            {
                Game1.gametype = Game1.GameType.Splash;
                Game1.mainMenu.menuStart = false;
            }
            else
            {
                Vector3 playerCameraPos = cameraPosition + new Vector3(0, upwards, 0);
                playerSphere.Center = playerCameraPos;

                Matrix rotationMatrix = Matrix.CreateRotationX(cameraRotation.X) * Matrix.CreateRotationY(cameraRotation.Y);
                Vector3 transformedReference = Vector3.Transform(cameraReference, rotationMatrix);
                cameraLookat = playerCameraPos + transformedReference;
                Matrix view = Matrix.CreateLookAt(playerCameraPos, cameraLookat, new Vector3(0, 1, 0));

                DrawCollisions(view, proj, "Toon");

                #region Drops

                drops.Draw(playerCameraPos, cameraRotation,
                    cameraLookat,
                    (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                    fov,
                    nearDistance,
                    farDistance,
                    "Toon",
                    proj);

                #endregion

                #region Weapons

                inventory.Draw(playerCameraPos, cameraRotation,
                    cameraLookat,
                    (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                    fov,
                    nearDistance,
                    farDistance,
                    selectedWeapon,
                    "Toon");

                #endregion

                #region Bullet Decal

                foreach (Bullet b in bullets)
                {
                    if (b.Counter > 200)
                    {
                        removeBullet = b;
                    }

                    b.Draw(gameTime, playerCameraPos, view, cameraRotation,
                        cameraLookat,
                        fov,
                        nearDistance,
                        farDistance,
                        proj,
                        "Toon");
                }

                #endregion

                // Draw other players

                #region Draw Warriors.

                foreach (NetworkGamer networkGamer in
                   Game1.netCode.networkSession.AllGamers)
                {
                    Player player = networkGamer.Tag as Player;

                    if (networkGamer.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                    {
                        if (!player.isDead)
                            player.Draw(playerModel, playerCameraPos, cameraRotation,
                            cameraLookat,
                            (float)gd.Viewport.Width / (float)gd.Viewport.Height,
                            fov,
                            nearDistance,
                            farDistance,
                            player,
                            "Toon",
                            proj);
                    }
                }

                foreach (Player player in deadPlayers)
                {
                    player.Draw(playerModel, playerCameraPos, cameraRotation,
                        cameraLookat,
                        (float)viewWidth / (float)viewHeight,
                        fov,
                        nearDistance,
                        farDistance,
                        player,
                        "Toon",
                        proj);
                }

                foreach (Player player in bots)
                {
                    player.Draw(playerModel, playerCameraPos, cameraRotation,
                        cameraLookat,
                        (float)viewWidth / (float)viewHeight,
                        fov,
                        nearDistance,
                        farDistance,
                        player,
                        "Toon",
                        proj);
                }

                #endregion
            }
        }

        /// <summary>
        /// Draws the skybox around the eye position with culling disabled, so both faces of its
        /// triangles render. It then restores the previous rasterizer state and disposes the
        /// temporary one.
        /// </summary>
        public void DrawSkybox(GraphicsDevice gd, Matrix proj)
        {
            Vector3 playerCameraPos = cameraPosition + new Vector3(0, upwards, 0);
            playerSphere.Center = playerCameraPos;

            Matrix rotationMatrix = Matrix.CreateRotationX(cameraRotation.X) * Matrix.CreateRotationY(cameraRotation.Y);
            Vector3 transformedReference = Vector3.Transform(cameraReference, rotationMatrix);
            cameraLookat = playerCameraPos + transformedReference;
            Matrix view = Matrix.CreateLookAt(playerCameraPos, cameraLookat, new Vector3(0, 1, 0));

            #region Skybox.

            RasterizerState originalState = gd.RasterizerState;
            RasterizerState rs = new RasterizerState();
            rs.CullMode = CullMode.None;
            gd.RasterizerState = rs;
            Game1.skybox.Draw(view, proj, playerCameraPos);
            gd.RasterizerState = originalState;
            rs.Dispose();

            #endregion
        }

        /// <summary>
        /// Final per-frame pass. It composites the scene through the edge shader, handles pickups
        /// and bullet removal, then draws the HUD, overlays, name tags, pause menu and countdown in
        /// one SpriteBatch, followed by the event log. Because pickups are handled here, they run
        /// once per drawn frame rather than once per update.
        /// </summary>
        public void Draw(GameTime gameTime,
                         SpriteBatch spriteBatch,
                         int viewWidth, int viewHeight,
                         GraphicsDevice gd,
                         SpriteFont Font1,
                         Model playerModel,
                         float nearDistance,
                         float farDistance,
                         Matrix proj,
                         int viewX,
                         int viewY,
                         int play)
        {
            if (null == Gamer.SignedInGamers[playerIndex])
            {
                Game1.gametype = Game1.GameType.Splash;
                Game1.mainMenu.menuStart = false;
            }
            else
            {
                Vector3 playerCameraPos = cameraPosition + new Vector3(0, upwards, 0);
                playerSphere.Center = playerCameraPos;

                Matrix rotationMatrix = Matrix.CreateRotationX(cameraRotation.X) * Matrix.CreateRotationY(cameraRotation.Y);
                Vector3 transformedReference = Vector3.Transform(cameraReference, rotationMatrix);
                cameraLookat = playerCameraPos + transformedReference;
                Matrix view = Matrix.CreateLookAt(playerCameraPos, cameraLookat, new Vector3(0, 1, 0));

                ApplyPostprocess(spriteBatch, viewWidth, viewHeight, gd, viewX, viewY, play);

                #region Pickup Assault Rifle

                // Touching a rifle drop plays the pickup sound, adds a rifle and selects slot 1.
                // The drop is removed after the loop because its list is being enumerated, and its
                // position is handed to UpdateInput to tell the other gamers.
                foreach (AssaultRifle r in drops.getWepList)
                {
                    if (playerSphere.Intersects(r.getBoundingSphere))
                    {
                        Game1.weaponPickupSound.Play();
                        removeAssault = r;
                        int playerI = 0;
                        if (playerIndex != Controller.playerOne)
                            playerI = 1;
                        inventory.addAssaultRifle(playerI, playerIndex);
                        selectedWeapon = 1; // Switch to assault rifle
                    }
                }

                if (removeAssault != null)
                {
                    drops.removeAssaultDrop(removeAssault);
                    removeAssaultNet = removeAssault; // Update across network.
                    removeAssault = null;
                }

                #endregion

                #region Pickup Handgun

                // The handgun pickup works the same way as the rifle pickup, selecting slot 2.
                foreach (Handgun r in drops.getHandgunList)
                {
                    if (playerSphere.Intersects(r.getBoundingSphere))
                    {
                        Game1.weaponPickupSound.Play();
                        removeHandgun = r;
                        int playerI = 0;
                        if (playerIndex != Controller.playerOne)
                            playerI = 1;
                        inventory.addHandgun(playerI, playerIndex);
                        selectedWeapon = 2; // Switch to Handgun
                    }
                }

                if (removeHandgun != null)
                {
                    drops.removeHandgunDrop(removeHandgun);
                    removeHandgunNet = removeHandgun; // Update across network.
                    removeHandgun = null;
                }

                #endregion

                #region Pickup Health Kit

                // Each kit restores 50 health, capped at 100; for example, 70 becomes 100, not
                // 120.
                foreach (HealthKit h in drops.getHealthKitList)
                {
                    if (playerSphere.Intersects(h.getBoundingSphere))
                    {
                        Game1.healing.Play();
                        removeHealthKit = h;

                        health = health + 50;
                        if (health > 100) health = 100;
                    }
                }

                if (removeHealthKit != null)
                {
                    drops.removeHealthKitDrop(removeHealthKit);
                    removeHealthKitNet = removeHealthKit; // Update across network.
                    removeHealthKit = null;
                }
                #endregion

                #region Bullet

                // Removes the one bullet marked by the 3D pass, after its enumeration has
                // finished.
                if (removeBullet != null)
                {
                    bullets.Remove(removeBullet);
                    removeBullet = null;
                }

                #endregion

                #region Weapons

                inventory.DrawHUD(spriteBatch, selectedWeapon, gd);

                #endregion

                #region Dead

                if (playerState == PlayerState.Dead)
                {
                    dead.Draw(spriteBatch, gd);
                }

                #endregion

                #region Draw Spotted Tags

                spriteBatch.Begin();

                // The parameter is replaced by the font chosen for split screen.
                Font1 = font;

                // The scoreboard shows while Back or Tab is held, and always after game over. In
                // mode 1 it lists this player's own kills and deaths.
                if (gamePad.Buttons.Back == ButtonState.Pressed || gameOver || keyState.IsKeyDown(Keys.Tab))
                {
                    pauseTexture.SetData<Color>(new Color[] { new Color(128, 128, 128, 255) });

                    spriteBatch.Draw(pauseTexture, new Rectangle
                        (0, 0, gd.Viewport.Width, gd.Viewport.Height),
                        Color.DarkBlue * tabFade);

                    if (tabFade < 0.5f) tabFade += 0.05f;

                    if (gameMode == 1)
                    {
                        spriteBatch.DrawString(Font1, "Kills - " + Convert.ToString(kills), new Vector2(gd.Viewport.Width - 320, (gd.Viewport.Height / 2) - 100), Color.LightGreen);
                        spriteBatch.DrawString(Font1, "Deaths - " + Convert.ToString(deaths), new Vector2(gd.Viewport.Width - 320, (gd.Viewport.Height / 2)), Color.LightGreen);
                    }
                }
                else
                    tabFade = 0;

                #region Intermission

                // The intermission text counts down whole seconds; at intermissionTime 4500 it
                // shows 20 - 4 = 16.
                if (intermission && gameStarted)
                {
                    string intermissionString = "Wave " + SpawnBots.waveNumber;
                    spriteBatch.DrawString(Font1, intermissionString, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(intermissionString).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(intermissionString).Y / 2) - 150), Color.White);

                    intermissionString = "Wave Starts In " + Convert.ToString(20 - intermissionTime / 1000) + " Seconds";
                    spriteBatch.DrawString(Font1, intermissionString, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(intermissionString).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(intermissionString).Y / 2) - 100), Color.White);
                }

                #endregion

                // Game-over screen: the seconds left before the lobby, the course time in mode 2,
                // and a success line in mode 3 unless every gamer died. The event log is cleared
                // on every frame while this screen shows.
                if (gameOver)
                {
                    Game1.eventLog.Clear();

                    spriteBatch.DrawString(Font1, "GAME OVER!", new Vector2(gd.Viewport.Width - (150 + Font1.MeasureString("GAME OVER!").X), 100f), Color.White);
                    spriteBatch.DrawString(Font1, Convert.ToString(20 - gameOverCount / 1000) + " Seconds To Lobby", new Vector2(gd.Viewport.Width - (150 + Font1.MeasureString(Convert.ToString(20 - gameOverCount / 1000) + " Seconds To Lobby").X), 150f), Color.White);

                    if (gameMode == 2)
                        spriteBatch.DrawString(Font1, "You completed the course in - " + Convert.ToString(timeInGame / 1000) + " seconds!", new Vector2(gd.Viewport.Width / 2 - (Font1.MeasureString("You completed the course in - " + Convert.ToString(timeInGame / 1000) + " seconds!").X / 2), gd.Viewport.Height / 2 - (Font1.MeasureString("You completed the course in - " + Convert.ToString(timeInGame / 1000) + " seconds!").Y / 2)), Color.White);
                    else if (gameMode == 3)
                    {
                        if (!survivalLose)
                            spriteBatch.DrawString(Font1, "Congratulations! You Survived!", new Vector2(gd.Viewport.Width / 2 - (Font1.MeasureString("Congratulations! You Survived!").X / 2), gd.Viewport.Height / 2 - (Font1.MeasureString("Congratulations! You Survived!").Y / 2)), Color.White);
                    }
                }

                #region Players

                if (Game1.netCode.networkSession != null)
                {
                    #region Draw Warriors.

                    // Added to facilitate showing all players' gamertags

                    float y = 100f + 50f;

                    // Lists the other gamers' K/D rows starting at y = 150 and shows a host notice
                    // for this player. Each Player's gamertag is refreshed from the session first.
                    foreach (NetworkGamer networkGamer in
                       Game1.netCode.networkSession.AllGamers)
                    {
                        Player player = networkGamer.Tag as Player;

                        player.gamertag = networkGamer.Gamertag;

                        Vector2 position = new Vector2(150f, 100f);

                        Vector2 origin = Vector2.Zero;

                        if (player.gamertag == Gamer.SignedInGamers[playerIndex].Gamertag)
                        {
                            if (networkGamer.IsHost)
                            {
                                spriteBatch.DrawString(Font1, "You are host!", position, Color.LightGreen, 0, origin, 1, SpriteEffects.None, 0.5f);
                            }
                        }

                        position = new Vector2(150f, y);

                        if (player.gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                        {
                            string kills = player.gamertag + " - K/D - " + player.Kills + "/" + player.Deaths;

                            if (gamePad.Buttons.Back == ButtonState.Pressed || gameOver || keyState.IsKeyDown(Keys.Tab))
                            {
                                if (gameMode == 1)
                                    spriteBatch.DrawString(Font1, kills, position, Color.LightGreen * (tabFade * 2), 0, origin, 1, SpriteEffects.None, 0.5f);
                            }

                            // Name tag: the point 1.5 above the gamer is projected to clip space
                            // and divided by W. NDC x and y in -1..1 map to 0..1 screen fractions
                            // with Y flipped, so (0.5, 0.5) becomes (0.75, 0.25), and the result
                            // is then scaled by the viewport size.
                            Vector4 v = new Vector4(player.playerPos.X, player.playerPos.Y + 1.5f, player.playerPos.Z, 1);
                            Vector4 uv = Vector4.Transform(v, view * proj);
                            Vector4 pv = uv / uv.W;
                            Vector2 textPos = new Vector2(pv.X, pv.Y) * new Vector2(0.5f, -0.5f);
                            textPos.X += 0.5f;
                            textPos.Y += 0.5f;

                            // A positive clip Z keeps points behind the camera from projecting
                            // onto a mirrored spot.
                            if (uv.Z > 0) // Behind the player, don't draw!
                            {
                                // Distance Check.
                                Ray ray = new Ray(cameraPosition, cameraLookat - cameraPosition);

                                // The tag shows only when the view ray from the camera hits the
                                // gamer's sphere within 30 units, which means only when aiming at
                                // them.
                                if (ray.Intersects(player.BSP) != null)
                                {
                                    float distance = (float)ray.Intersects(player.BSP);
                                    if (distance < 30)
                                    {
                                        Vector2 originPos = Vector2.Zero;
                                        originPos = Font1.MeasureString(player.gamertag) / 2;
                                        spriteBatch.DrawString(Font1, player.gamertag, new Vector2(textPos.X * gd.Viewport.Width, textPos.Y * gd.Viewport.Height), Color.Blue, 0, originPos, 1, SpriteEffects.None, 0.5f);
                                    }
                                }
                            }

                            // Rows advance only for other gamers, so the local gamer leaves no gap
                            // in the list.
                            y += Font1.LineSpacing + 50;
                        }
                    }

                    #endregion

                    // Health shows the eased tempHealth, rounded and right-aligned 150 px from the
                    // edge. Bot modes add a count of the remaining bots.
                    Vector2 positionHealth = new Vector2(gd.Viewport.Width - (150 + Font1.MeasureString("Health - " + Convert.ToString(Math.Round(tempHealth, 0))).X), gd.Viewport.Height - 150f);
                    spriteBatch.DrawString(Font1, "Health - " + Convert.ToString(Math.Round(tempHealth, 0)), positionHealth, Color.LightGreen);

                    if (gameMode > 1)
                    {
                        positionHealth = new Vector2(gd.Viewport.Width - (150 + Font1.MeasureString("Bots Left - " + Convert.ToString(bots.Count)).X), 200f);
                        spriteBatch.DrawString(Font1, "Bots Left - " + Convert.ToString(bots.Count), positionHealth, Color.LightGreen);
                    }

                    if (hasHitPlayer)
                    {
                        Vector2 positionHit = new Vector2(gd.Viewport.Width / 2, gd.Viewport.Height / 2);
                        spriteBatch.DrawString(Font1, "X", positionHit, Color.White * fadeHitPlayer, 0f, font.MeasureString("X") / 2, 1f, SpriteEffects.None, 0);

                        fadeHitPlayer -= 0.1f;
                        if (fadeHitPlayer <= 0)
                            hasHitPlayer = false;
                    }

                    // The red overlay starts at 0.8 and loses 0.01 per frame, so a hit tints the
                    // screen for about 80 frames. Each new hit restarts it at 0.8.
                    if (displayBlood)
                    {
                        bloodTexture.SetData<Color>(new Color[] { new Color(203, 0, 0, 255) });

                        spriteBatch.Draw(bloodTexture, new Rectangle
                            (0, 0, gd.Viewport.Width, gd.Viewport.Height),
                            Color.Red * fadeBlood);

                        fadeBlood -= 0.01f;
                        if (fadeBlood <= 0)
                            displayBlood = false;
                    }
                }

                #endregion

                #region Pause

                // The pause list is centred with 50 px between items. The selected item is drawn
                // cyan with the pulsing alpha; the others are white and opaque.
                if (isPaused)
                {
                    pauseTexture.SetData<Color>(new Color[] { new Color(128, 128, 128, 255) });

                    spriteBatch.Draw(pauseTexture, new Rectangle
                        (0, 0, gd.Viewport.Width, gd.Viewport.Height),
                        Color.LightGray * 0.5f);

                    int y = 0;
                    for (int j = 0; j < menuObjects.Count(); j++)
                    {
                        int col = 0;

                        if (j == selectedMenuObject)
                        {
                            col = 0;
                            selectedText = logoFade;
                        }
                        else
                            col = 255;

                        spriteBatch.DrawString(Font1, menuObjects[j], new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(menuObjects[j]).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(menuObjects[j]).Y / 2) + y), new Color(col, 255, 255, (byte)selectedText));
                        y += 50;
                        selectedText = 255f;
                    }
                }

                #endregion

                // Pre-match overlay with the mode title, subtitles and the seconds left; for
                // example, it shows 20 - 7 = 13 at tillGameStart 7400.
                if (!gameStarted)
                {
                    pauseTexture.SetData<Color>(new Color[] { new Color(128, 128, 128, 255) });

                    spriteBatch.Draw(pauseTexture, new Rectangle
                        (0, 0, gd.Viewport.Width, gd.Viewport.Height),
                        Color.LightGray * 0.7f);

                    string text = BattleCubes.Settings.Settings.GetGameMode(gameMode);
                    spriteBatch.DrawString(Font1, text, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(text).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(text).Y / 2) - 300), new Color(0, 255, 0, 255));

                    text = BattleCubes.Settings.Settings.GetGameModeSubTitle(gameMode);
                    spriteBatch.DrawString(Font1, text, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(text).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(text).Y / 2) - 250), new Color(0, 200, 0, 255));

                    text = BattleCubes.Settings.Settings.GetGameModeSubTitle2(gameMode);
                    spriteBatch.DrawString(Font1, text, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(text).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(text).Y / 2) - 200), new Color(0, 200, 0, 255));

                    text = "Match begins in";
                    spriteBatch.DrawString(Font1, text, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(text).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(text).Y / 2)), new Color(0, 0, 0, 255));

                    text = Convert.ToString(secondsToGameStart - tillGameStart / 1000);
                    spriteBatch.DrawString(Font1, text, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(text).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(text).Y / 2) + 100), new Color(0, 0, 0, 255));

                    text = "seconds";
                    spriteBatch.DrawString(Font1, text, new Vector2((gd.Viewport.Width / 2) - (Font1.MeasureString(text).X / 2), (gd.Viewport.Height / 2) - (Font1.MeasureString(text).Y / 2) + 200), new Color(0, 0, 0, 255));
                }
                spriteBatch.End();

                #endregion

                #region Event Log

                // Counts drawn frames; Update turns the count into frameRate each second.
                frameCounter++;

                // Default depth testing and opaque blending are restored before the event log
                // draws, replacing the states the SpriteBatch passes above left behind.
                gd.DepthStencilState = DepthStencilState.Default;
                gd.BlendState = BlendState.Opaque;
                Game1.eventLog.Draw(spriteBatch, gd.Viewport.Width, gd.Viewport.Height, gd, font);

                #endregion

            }
        }

        #endregion

        /// Network
        private void HandleGameplayInput(Player player, GameTime gameTime)
        {
            // Errors from the send and receive step are swallowed, so the loops below still run
            // for the remaining gamers.
            try
            {
                // Update local information to player.
                UpdateInput(player, gameTime);
            }
            catch
            {
                // Being kicked out of the session for some reason.
            }

            // Each remote gamer's Player runs UpdateRemote with 6 on every call.
            foreach (NetworkGamer networkGamer in
                   Game1.netCode.networkSession.AllGamers)
            {
                if (networkGamer.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                {
                    Player remote = networkGamer.Tag as Player;
                    remote.UpdateRemote(6);
                }
            }

            // The session is pumped on every fifth call. Calls 1 to 4 return here, and the 5th
            // resets the counter and updates; packets are still queued on every call.
            networkSendTick++;
            if (networkSendTick < 5) return;
            networkSendTick = 0;
            Game1.netCode.networkSession.Update();
        }

        /// <summary>
        /// Reads all pending packets, then writes and sends one packet about this player. Written
        /// in order: gameStarted, countdown ms (before start), position with jump height, rotation,
        /// health, weapon, hat, dead flag, kills, deaths, then three flagged drop positions. Next
        /// come a flagged hit (target, damage, shooter), a flagged kill message with position, and
        /// a flagged shot (direction, position, rotation). Bot modes then add a flagged dead-bot id
        /// and the target and untarget records, and gameOver comes last.
        /// </summary>
        private void UpdateInput(Player player, GameTime gameTime)
        {
            // Picks the local network gamer whose gamertag matches this controller's signed-in
            // gamer, trying index 0 and then 1.
            LocalNetworkGamer localGamer = Game1.netCode.networkSession.LocalGamers[0];

            if (localGamer.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                localGamer = Game1.netCode.networkSession.LocalGamers[1];

            foreach (NetworkGamer networkGamer in
                Game1.netCode.networkSession.RemoteGamers)
            {
                // Voice to every remote gamer is turned off on every call.
                localGamer.EnableSendVoice(networkGamer, false);
            }

            // Receiving first means that any hit or kill received now is already applied when this
            // player's state is written below.
            ReceiveNetworkData(localGamer, gameTime);

            packetWriter.Write(gameStarted);

            #region Countdown

            if (!gameStarted)
            {
                // Receivers read this value only when the flag they just read is false, which
                // keeps the field order aligned.
                packetWriter.Write(tillGameStart);
            }

            #endregion

            packetWriter.Write(cameraPosition + new Vector3(0, upwards, 0));
            packetWriter.Write(cameraRotation);
            packetWriter.Write(health);
            packetWriter.Write(selectedWeapon);
            packetWriter.Write(Hat);

            // Any state other than Alive is sent as dead.
            if (playerState != PlayerState.Alive)
                packetWriter.Write(true);
            else
                packetWriter.Write(false);

            packetWriter.Write(kills);
            packetWriter.Write(deaths);

            #region Drops

            #region Pickup Assault Rifle

            // Each drop record is a flag plus the picked item's position. The Net field is
            // cleared, so each pickup is sent once.
            if (removeAssaultNet != null)
            {
                packetWriter.Write(true);
                packetWriter.Write(removeAssaultNet.riflePos);
                removeAssaultNet = null;
            }
            else
            {
                packetWriter.Write(false);
            }

            #endregion

            #region Pickup Handgun

            if (removeHandgunNet != null)
            {
                packetWriter.Write(true);
                packetWriter.Write(removeHandgunNet.wepPos);
                removeHandgunNet = null;
            }
            else
            {
                packetWriter.Write(false);
            }

            #endregion

            #region Pickup Health Kit

            if (removeHealthKitNet != null)
            {
                packetWriter.Write(true);
                packetWriter.Write(removeHealthKitNet.pos);
                removeHealthKitNet = null;
            }
            else
            {
                packetWriter.Write(false);
            }
            #endregion

            #endregion

            // A hit is sent once: the target name or bot id, the damage, and this gamer's name as
            // the shooter.
            if (gamertagHit.Length > 0)
            {
                packetWriter.Write(true);
                packetWriter.Write(gamertagHit);
                packetWriter.Write(bulletDamage);
                packetWriter.Write(Gamer.SignedInGamers[playerIndex].Gamertag);
                gamertagHit = "";
            }
            else
            {
                packetWriter.Write(false);
            }

            // The death message travels with this player's ground position, so other machines
            // place the corpse and drop at the same spot.
            if (killString.Length > 0)
            {
                packetWriter.Write(true);
                packetWriter.Write(killString);
                packetWriter.Write(cameraPosition);
                killString = "";
            }
            else
            {
                packetWriter.Write(false);
            }

            packetWriter.Write(hasFiredBullet);

            if (hasFiredBullet)
            {
                packetWriter.Write(bulletDir);
                packetWriter.Write(bulletPos);
                packetWriter.Write(bulletRot);
                hasFiredBullet = false;
            }

            #region BotDeath

            #region Change Dead Bots State

            // Bot-mode fields are written only when gameMode > 1. Every gamer reads the mode from
            // the same session property, so sender and receiver agree on the layout.
            if (gameMode > 1)
            {
                #region deadBot

                if (deadBotID.Length > 0)
                {
                    packetWriter.Write(true);
                    packetWriter.Write(deadBotID);
                    deadBotID = "";
                }
                else
                {
                    packetWriter.Write(false);
                }

                #endregion
            }

            #endregion

            #region Bot Target

            // Target records are always written in bot modes, with empty strings meaning no
            // change, and are cleared after sending.
            if (gameMode > 1)
            {
                packetWriter.Write(targetBotID);
                packetWriter.Write(targetBotPos);
                packetWriter.Write(targetBotName);
                targetBotName = "";
                targetBotPos = Vector3.Zero;
                targetBotID = "";

                packetWriter.Write(noTargetBotID);
                noTargetBotID = "";
            }

            #endregion

            #endregion

            packetWriter.Write(gameOver);
            // ReliableInOrder delivers packets in sequence, so countdown values and one-shot
            // events arrive in the order they were sent.
            localGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Drains every queued packet and applies those from other gamers field by field, in
        /// UpdateInput's write order. A skipped read would shift every later field.
        /// </summary>
        private void ReceiveNetworkData(LocalNetworkGamer gamer, GameTime gameTime)
        {
            #region Receive From Network

            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(packetReader,
                                  out sender);

                // Packets from this controller's own gamer are not read further; the next
                // ReceiveData refills the reader.
                if (sender.Gamertag != Gamer.SignedInGamers[playerIndex].Gamertag)
                {
                    Player remotePlayer = sender.Tag as Player;

                    // Before the start, a non-host adopts the first countdown value it receives so
                    // its countdown matches the sender's. Later values are read and discarded to
                    // keep the stream aligned. A sender that has started starts this player's
                    // match too.
                    if (!packetReader.ReadBoolean())
                    {
                        int tillStart = 0;

                        if (!announcedStart && !Game1.netCode.networkSession.IsHost)
                            tillGameStart = packetReader.ReadInt32();
                        else
                            tillStart = packetReader.ReadInt32();

                        announcedStart = true;
                    }
                    else
                    {
                        gameStarted = true;

                        if (!Game1.gamePlay.sound_fight_played)
                        {
                            Game1.announcement_fight.Play();
                            Game1.gamePlay.sound_fight_played = true;
                        }
                    }

                    // The previous pose is kept and smoothing is reset to 1, so the remote Player
                    // can blend from there to the new simulated pose.
                    remotePlayer.prevPosition = remotePlayer.playerPos;
                    remotePlayer.prevRotation = remotePlayer.playerRot;
                    remotePlayer.currentSmoothing = 1f;
                    remotePlayer.simPosition = packetReader.ReadVector3();
                    remotePlayer.simRotation = packetReader.ReadVector3();
                    remotePlayer.Health = packetReader.ReadInt32();
                    remotePlayer.SelectedWeapon = packetReader.ReadInt32();
                    remotePlayer.Hat = packetReader.ReadInt32();
                    remotePlayer.Dead = packetReader.ReadBoolean();
                    remotePlayer.Kills = packetReader.ReadInt32();
                    remotePlayer.Deaths = packetReader.ReadInt32();

                    #region Package for drops.

                    #region Remove Assault Rifle

                    // Finds the local drop at exactly the sent position. With no match, a fresh
                    // instance that is not in the list is passed to the removal.
                    if (packetReader.ReadBoolean())
                    {
                        Vector3 pos = packetReader.ReadVector3();

                        AssaultRifle assault = new AssaultRifle();
                        foreach (AssaultRifle r1 in drops.getWepList)
                        {
                            if (r1.riflePos == pos)
                            {
                                assault = r1;
                            }
                        }
                        drops.removeAssaultDrop(assault);
                    }

                    #endregion

                    #region Remove Handgun

                    if (packetReader.ReadBoolean())
                    {
                        Vector3 pos = packetReader.ReadVector3();

                        Handgun handgun = new Handgun();
                        foreach (Handgun h in drops.getHandgunList)
                        {
                            if (h.wepPos == pos)
                            {
                                handgun = h;
                            }
                        }
                        drops.removeHandgunDrop(handgun);
                    }

                    #endregion

                    #region Remove Health Kit

                    if (packetReader.ReadBoolean())
                    {
                        Vector3 pos = packetReader.ReadVector3();

                        HealthKit hp = new HealthKit();
                        foreach (HealthKit h in drops.getHealthKitList)
                            if (h.pos == pos) hp = h;
                        drops.removeHealthKitDrop(hp);
                    }

                    #endregion

                    #endregion

                    // Hit record. In bot modes the target is a bot id whose health drops by the
                    // damage. Otherwise, if this player is the target, health drops, the screen
                    // flashes and the view kicks up 0.05 rad. The shooter becomes the killer once
                    // health reaches 0.
                    if (packetReader.ReadBoolean())
                    {

                        if (gameMode > 1)
                        {
                            string id = packetReader.ReadString();
                            int damage = packetReader.ReadInt32();
                            // The shooter's name is not needed for bots but is read to keep the
                            // stream aligned.
                            packetReader.ReadString();

                            foreach (Player bot in bots)
                            {
                                if (bot.id == id)
                                    bot.Health -= damage;
                            }
                        }
                        else
                        {
                            if (packetReader.ReadString() == Gamer.SignedInGamers[playerIndex].Gamertag)
                            {
                                health = health - packetReader.ReadInt32();
                                displayBlood = true;
                                fadeBlood = 0.8f;
                                Game1.playerHitSound.Play();

                                string killerName = packetReader.ReadString();

                                if (health <= 0)
                                {
                                    killer = killerName;
                                }

                                // Kick the player up!
                                cameraRotation.X -= 0.05f;
                            }
                            else
                            {
                                // Hits on another gamer are read and dropped. In the writer's
                                // layout, the second string is the shooter's name.
                                int damage = 0;
                                string victim = "";
                                damage = packetReader.ReadInt32();
                                victim = packetReader.ReadString();
                            }
                        }
                    }

                    // Kill record. The first controller logs it, and it credits this player when
                    // the message starts with its gamertag followed by " killed ", which is the
                    // format a victim builds on death. Reaching maxKills ends the match.
                    if (packetReader.ReadBoolean())
                    {
                        string kill = packetReader.ReadString();
                        if (playerIndex == Controller.playerOne) Game1.eventLog.addString(kill);
                        if (kill.StartsWith(Gamer.SignedInGamers[playerIndex].Gamertag + " killed ", StringComparison.Ordinal)) kills++;

                        #region - Game Over check

                        if (kills >= maxKills)
                        {
                            GameOver();
                        }

                        #endregion

                        // A corpse and a weapon drop 5 units along +Z are added at the sent
                        // position.
                        Vector3 deathPosition = packetReader.ReadVector3();

                        Player newPlayer = new Player();
                        newPlayer.playerRot = remotePlayer.playerRot;
                        newPlayer.playerRot.Z = MathHelper.ToRadians(90.0f);
                        newPlayer.playerRot.Y = 0;
                        newPlayer.playerPos = deathPosition;
                        newPlayer.playerPos.Y = -1;
                        newPlayer.SelectedWeapon = remotePlayer.SelectedWeapon;
                        newPlayer.Hat = remotePlayer.Hat;
                        deadPlayers.Add(newPlayer);

                        drops.Add(newPlayer.SelectedWeapon, deathPosition + new Vector3(0, 0, 5));
                    }

                    if (packetReader.ReadBoolean())
                    {
                        Vector3 direction = packetReader.ReadVector3();
                        Vector3 position = packetReader.ReadVector3();
                        Vector3 rotation = packetReader.ReadVector3();

                        // The bullet's visual direction is derived from the sender's stored
                        // rotation; the sent direction and rotation are passed alongside it.
                        Vector3 bulletDirection = new Vector3(-8.5f * (float)Math.Sin(MathHelper.ToRadians(remotePlayer.playerRot.X - 20)), 1.5f * (float)Math.Cos(MathHelper.ToRadians(remotePlayer.playerRot.Y - 90 - 20)), -1.5f * (float)Math.Cos(MathHelper.ToRadians(remotePlayer.playerRot.X - 10)));

                        // The gunshot is positioned at the bullet's origin, relative to a listener
                        // at this camera, and kept in soundEffectList so Update can dispose old
                        // instances.
                        SoundEffectInstance s = Game1.assault_fire.CreateInstance();
                        AudioEmitter audioEmitter = new AudioEmitter();
                        AudioListener a = new AudioListener();
                        audioEmitter.Position = position;
                        a.Position = cameraPosition;
                        s.Volume = 1.0f;
                        s.Apply3D(a, audioEmitter);
                        soundEffectList.Add(s);

                        soundEffectList[soundEffectList.Count - 1].Play();
                        Bullet b = new Bullet(position, direction, rotation, bulletDirection);
                        bullets.Add(b);
                    }

                    // Dead bot: the matching bot becomes a corpse and leaves the list; if it was
                    // already removed locally, nothing happens. These locals hide the deadBot and
                    // deadBotID fields, leaving them untouched.
                    if (gameMode > 1)
                    {
                        if (packetReader.ReadBoolean())
                        {
                            string deadBotID = packetReader.ReadString();

                            Player deadBot = null;

                            foreach (Player bot in bots)
                            {
                                if (bot.id == deadBotID) deadBot = bot;
                            }

                            if (deadBot != null)
                            {
                                Player newPlayer = new Player();
                                newPlayer.playerRot = deadBot.playerRot;
                                newPlayer.playerRot.Z = MathHelper.ToRadians(90.0f);
                                newPlayer.playerRot.Y = 0;
                                newPlayer.playerPos = deadBot.playerPos;
                                newPlayer.playerPos.Y = -1;
                                newPlayer.SelectedWeapon = deadBot.SelectedWeapon;
                                newPlayer.Hat = deadBot.Hat;
                                newPlayer.Zombie = deadBot.Zombie;
                                newPlayer.isBoss = deadBot.isBoss;
                                newPlayer.isDead = true;
                                deadPlayers.Add(newPlayer);

                                bots.Remove(deadBot);
                            }
                        }
                    }

                    #region Zombie

                    // Target record from the sender's host logic. A non-empty id makes that bot
                    // chase the named gamer, and the untarget id stops a bot chasing.
                    if (gameMode > 1)
                    {
                        string tBotID = packetReader.ReadString();
                        Vector3 tBotPos = packetReader.ReadVector3();
                        string tBotName = packetReader.ReadString();

                        if (tBotID.Length > 0)
                        {
                            foreach (Player bot in bots)
                            {

                                if (bot.id == tBotID)
                                {
                                    bot.currentZombieTarget = tBotPos;
                                    bot.currentTargetName = tBotName;
                                    bot.isChasing = true;
                                }
                            }
                        }

                        string nBotID = packetReader.ReadString();

                        if (nBotID.Length > 0)
                        {
                            foreach (Player bot in bots)
                            {
                                if (bot.id == nBotID)
                                {
                                    bot.currentTargetName = "";
                                    bot.isChasing = false;
                                }
                            }
                        }
                    }

                    #endregion

                    #region Game Over

                    // A sender's game-over flag ends the match here as well; GameOver ignores
                    // repeats.
                    if (packetReader.ReadBoolean())
                    {
                        GameOver();
                    }

                    #endregion
                }
            }

            #endregion

        }

        /// <summary>
        /// Ends the match once. It requires a started match that is not already over, then sets
        /// gameOver and plays the end sounds once across local players. It also adds this match's
        /// kills and deaths to this controller's saved stats.
        /// </summary>
        void GameOver()
        {
            // Within the first 2000 ms it only clears gameStarted. That sends Update back to the
            // countdown branch, which restarts play as soon as tillGameStart is past the countdown
            // again.
            if (startDelay < 2000)
            {
                gameStarted = false;
            }
            else
            {
                if (!gameStarted) return;
                if (gameOver) return;

                gameOver = true;
                gameOverCount = 0;
                selectedWeapon = 0;

                if (!Game1.gamePlay.sound_gameover_played)
                {
                    if (inGameMusic != null) inGameMusic.Stop();
                    Game1.gamePlay.sound_gameover_played = true;
                    Game1.announcement_gameover.Play();
                    Game1.gameOverSound.Play();
                }

                if (Controller.playerOne == playerIndex)
                {
                    Game1.playerOneStats.Kills += kills;
                    Game1.playerOneStats.Deaths += deaths;
                    Game1.playerOneStats.Save();
                }
                else if (Controller.playerTwo == playerIndex)
                {
                    Game1.playerTwoStats.Kills += kills;
                    Game1.playerTwoStats.Deaths += deaths;
                    Game1.playerTwoStats.Save();
                }
            }
        }

        /// <summary>
        /// Draws the scene render target through the postprocess effect's EdgeDetect technique into
        /// a rectangle at viewX, viewY of the view's size. Edge width and intensity come from
        /// settings, and the normal-depth target is bound as NormalDepthTexture.
        /// </summary>
        public void ApplyPostprocess(SpriteBatch spriteBatch,
                             float viewWidth, float viewHeight,
                             GraphicsDevice gd, int viewX, int viewY, int play)
        {
            // For play 1 the rectangle's X becomes minus half the view width; for example, -640
            // for a 1280-wide view.
            if (play == 1)
            {
                viewX = (int)(viewWidth / 2 * -1);
            }

            #region Apply Postprocess
            Effect effect = Game1.postprocessEffect;

            EffectParameterCollection parameters = effect.Parameters;

            // Set the values of parameters the toon shading shader uses.

            parameters["EdgeWidth"].SetValue(Game1.Settings.EdgeWidth);
            parameters["EdgeIntensity"].SetValue(Game1.Settings.EdgeIntensity);

            Vector2 resolution = new Vector2(viewWidth, viewHeight);

            parameters["ScreenResolution"].SetValue(resolution);

            Texture2D normalDepthTexture = Game1.normalDepthRenderTarget;

            parameters["NormalDepthTexture"].SetValue(normalDepthTexture);

            // Select the appropriate effect technique from our effect file.
            string postProcessTechnique;

            postProcessTechnique = "EdgeDetect";

            effect.CurrentTechnique = effect.Techniques[postProcessTechnique];

            // Activate the appropriate effect technique.
            spriteBatch.Begin(SpriteSortMode.Deferred,
                                  BlendState.Opaque, null, null, null,
                                  effect);

            // Draw a fullscreen sprite to apply the postprocessing effect.
            spriteBatch.Draw(Game1.sceneRenderTarget,
                             new Rectangle(viewX,
                                              viewY,
                                              (int)viewWidth,
                                              (int)viewHeight),
                             Color.White);

            spriteBatch.End();
            #endregion
        }

        /// <summary>
        /// Draws every collision model with the named technique and stores view times projection in
        /// viewproj. The world matrix is the mesh's bone transform, then the X, Y and Z rotations
        /// converted from degrees, then the translation; a rotation of (0,90,0) turns a wall a
        /// quarter turn about Y.
        /// </summary>
        private void DrawCollisions(Matrix view, Matrix proj, string effectName)
        {
            viewproj = view * proj;

            #region Draw Collision Models

            for (int i = 0; i < collisionModels.Count; i++)
            {
                // Absolute bone transforms are copied for each model on every draw, so nested
                // bones are placed correctly.
                Matrix[] bones = new Matrix[collisionModels[i].ColModel.Bones.Count];
                collisionModels[i].ColModel.CopyAbsoluteBoneTransformsTo(bones);

                foreach (ModelMesh mesh in collisionModels[i].ColModel.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        // Select the appropriate effect technique.
                        effect.CurrentTechnique = effect.Techniques[effectName];

                        // Compute relevant matrices.
                        Matrix world = bones[mesh.ParentBone.Index] *
                                        Matrix.CreateRotationX(MathHelper.ToRadians(collisionModels[i].Rotation.X)) *
                                        Matrix.CreateRotationY(MathHelper.ToRadians(collisionModels[i].Rotation.Y)) *
                                        Matrix.CreateRotationZ(MathHelper.ToRadians(collisionModels[i].Rotation.Z)) *
                                        Matrix.CreateTranslation(collisionModels[i].Position);

                        effect.Parameters["World"].SetValue(world);
                        effect.Parameters["View"].SetValue(view);
                        effect.Parameters["Projection"].SetValue(proj);

                        // Fire off bones
                        ModelBone fireBone = null;

                        // firePos names a mesh whose parent bone is used as an emitter; "None"
                        // means the model has no such mesh. When no battle particles are alive, a
                        // bone named Fx_TopLeft or Fx_TopRight adds a shooting light, particles
                        // and smoke, passing true for the left bone and false for the right.
                        if (collisionModels[i].firePos != "None")
                        {
                            // Getting the bone
                            foreach (ModelMesh bone in collisionModels[i].ColModel.Meshes)
                            {
                                if (bone.Name == collisionModels[i].firePos) fireBone = bone.ParentBone;
                            }
                        }

                        // Bullets
                        if (fireBone != null)
                        {
                            if (Game1.battleParticles.particles.Count < 1)
                            {
                                if (fireBone.Name == "Fx_TopLeft")
                                {
                                    Game1.arena.addShootingLight(Matrix.Invert(bones[mesh.ParentBone.Index] * world), fireBone.Transform.Translation, Matrix.CreateRotationY(collisionModels[i].Rotation.Y));
                                    Game1.battleParticles.AddParticle(Vector3.Transform(fireBone.Transform.Translation, bones[mesh.ParentBone.Index] * world), Matrix.CreateRotationY(collisionModels[i].Rotation.Y), true);
                                    Game1.battleSmoke.AddParticle(Vector3.Transform(fireBone.Transform.Translation, bones[mesh.ParentBone.Index] * world), Matrix.CreateRotationY(collisionModels[i].Rotation.Y));
                                }
                                else if (fireBone.Name == "Fx_TopRight")
                                {
                                    Game1.arena.addShootingLight(Matrix.Invert(bones[mesh.ParentBone.Index] * world), fireBone.Transform.Translation, Matrix.CreateRotationY(collisionModels[i].Rotation.Y));
                                    Game1.battleParticles.AddParticle(Vector3.Transform(fireBone.Transform.Translation, bones[mesh.ParentBone.Index] * world), Matrix.CreateRotationY(collisionModels[i].Rotation.Y), false);
                                    Game1.battleSmoke.AddParticle(Vector3.Transform(fireBone.Transform.Translation, bones[mesh.ParentBone.Index] * world), Matrix.CreateRotationY(collisionModels[i].Rotation.Y));
                                }
                            }
                        }
                    }
                    // Each mesh is drawn once, after all of its effects are configured.
                    mesh.Draw();
                }
            }
            #endregion
        }

        #endregion
    }
}
