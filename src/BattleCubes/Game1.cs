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

namespace BattleCubes
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        ////// Graphics ////
        #region Graphics;
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static float aspectRatio;
        int viewWidth, viewHeight;
        public static Vector2 centerScreen;
        #endregion

        //////// MAIN MENU ////////
        #region Menu
        public enum GameType { Menu, Game, Splash, Lobby };
        /// <summary>
        /// Only one screen is updated and drawn per frame, chosen by this value; other screens
        /// switch by setting it.
        /// </summary>
        public static GameType gametype = GameType.Menu;
        /// <summary>
        /// Checked at the start of Update, so setting it ends the game on the next update, not at
        /// once.
        /// </summary>
        public static bool ExitGame = false;
        //Menu Stuff
        public static Menu.MainMenu mainMenu = new Menu.MainMenu();
        public static Menu.Splash splashMenu = new Menu.Splash();
        public static Menu.Lobby lobbyMenu = new Menu.Lobby();
        public static XBLI.NetCode netCode = new XBLI.NetCode();
        public static Gameplay.Gameplay gamePlay = new Gameplay.Gameplay();
        public static Gameplay.EventLog eventLog = new Gameplay.EventLog();
        // Menu Textures //
        public static Texture2D mainMenuBG;
        public static SpriteFont Font1;
        public static SpriteFont Font2;
        // Game Version //
        public static string versionNum = "1.01";
        public static int buildNum = 101;
        #endregion

        ////////////// Splash Screen ////////////////////
        #region Splash Screen;
        Texture2D logo;
        float logoFade = 0;
        bool logoStarted = false;
        bool wasNorm = false;
        #endregion;

        ////// Main Menu Logo /////
        Texture2D mainLogo;

        ////// Player Stats /////
        public static PlayerStats playerOneStats = new PlayerStats();
        public static PlayerStats playerTwoStats = new PlayerStats();

        //Key State
        KeyboardState keyState;
        // Models needed to the game
        public static Model playerModel, tbear, floor;
        public static Texture2D floorTexture;
        public static Texture2D assaultMuzzleFlash;
        public static Model assaultRifleModel, assaultRifleModel_FPS;
        public static Model cowboyHat, styleHat, baseballHat, foolshat, octopusHat, witchHat;
        public static Model signpost;
        public static Model carModel;
        public static Model bulletModel;
        public static Model handgunModel, handgunModel_FPS;
        public static Model healthKit;
        public static Model wallModel;
        public static Model zombiePlayer;
        public static Model bossZombie;
        public static Model towerModel, bigWallModel;

        // Variables //
        List<object> bullets = new List<object>();
        List<object> playerBullets = new List<object>();
        public static GameTime pubGameTime = new GameTime();
        float selectedText = 255;
        double timeSinceMove = 0;
        List<object> playerArray = new List<object>();
        int settingsIndex = 0;

        // Sounds //
        public static Song mainMenuSong;
        public static SoundEffect battleIntro;
        public static SoundEffect gameOverSound;
        public static SoundEffect announcement_321, announcement_deathmatch, announcement_fight, announcement_gameover;
        public static SoundEffect runSound, walkSound;
        public static SoundEffect jumpSound, jumpLandSound;
        public static SoundEffect assault_fire, assault_empty, assault_reload;
        public static SoundEffect playerHitSound;
        public static SoundEffect menuItemChange, menuItemSelect;
        public static SoundEffect inGameMusic;
        public static SoundEffect introSound;
        public static SoundEffect handgun_fire, handgun_reload;
        public static SoundEffect getHealth, healing;
        public static SoundEffect weaponPickupSound;
        public static SoundEffect waveComplete;

        // NPR!!! //
        public static Effect postprocessEffect;
        public static RenderTarget2D sceneRenderTarget;
        public static RenderTarget2D normalDepthRenderTarget;
        public static PresentationParameters pp;

        /// <summary>
        /// Returns a Settings structure for post processing
        /// </summary>
        public static NonPhotoRealisticSettings Settings
        {
            get 
            { 
                // Always the first preset; there is no way to pick another one at run time.
                return NonPhotoRealisticSettings.PresetSettings[0];
             }
        }

        //// Skybox Variable ////
        public static Skybox skybox;

        public static List<Texture2D> textures;

        //// Firing Effects ////
        public static Gameplay.Effects.BattleParticles battleParticles;
        public static Gameplay.Effects.BattleSmoke battleSmoke;
        public static Gameplay.Effects.Arena arena;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // The gamer services component must be added before Initialize, since the network and
            // sign in calls depend on it.
            Components.Add(new GamerServicesComponent(this));
            // These handlers are wired in the constructor so sign in and invite events arriving
            // before any screen runs are not missed.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(netCode.SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(netCode.SignedInGamer_SignedOut);
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(netCode.InviteAccepted);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            graphics.PreferredBackBufferWidth = 1920;
            graphics.PreferredBackBufferHeight = 1080;
            graphics.IsFullScreen = true;
            // Without vertical sync the frame rate rests on the fixed time step alone.
            graphics.SynchronizeWithVerticalRetrace = false;
            // Applying now lets the viewport read below report the new size, so the aspect ratio
            // is 1920 / 1080, about 1.78, when full screen is granted.
            graphics.ApplyChanges();
            viewHeight = graphics.GraphicsDevice.Viewport.Height;
            viewWidth = graphics.GraphicsDevice.Viewport.Width;
            // The cast keeps the division in floating point; integer division would give 1 for
            // 1920 by 1080.
            aspectRatio = (float)viewWidth / viewHeight;
            Window.Title = "Battle Cubes";
            IsMouseVisible = false;
            IsFixedTimeStep = true;

            // Integer halves, so an odd width or height is rounded down, for example 1920 by 1080
            // gives 960, 540.
            centerScreen = new Vector2(viewWidth / 2, viewHeight / 2);

            // The game starts on the splash screen, overriding the Menu default in the field.
            gametype = GameType.Splash;

            base.Initialize();

            // Configure Timer
            int framerate = 60;
            // 10,000,000 ticks / 60 gives 166,666 ticks, about 16.67 ms per update; the integer
            // division drops the fraction.
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / framerate);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Splash Screen //
            logo = Content.Load<Texture2D>("Resources/Splash/BrilefenLogo");

            // Main Menu //
            mainLogo = Content.Load<Texture2D>("Resources/MainMenu/BattleCubes");
            mainMenuSong = Content.Load<Song>("Resources/MainMenu/Music/BCTitle_NewFinal");
            mainMenuBG = Content.Load<Texture2D>("Resources/MainMenu/BCMainMenuBG");
            Font1 = Content.Load<SpriteFont>("Resources/MainMenu/MenuFont");
            Font2 = Content.Load<SpriteFont>("Resources/MainMenu/MenuFont1");

            // Player //
            playerModel = Content.Load<Model>("Resources/Models/Player/player");

            // Objects //
            tbear = Content.Load<Model>("Resources/Models/Objects/Teddy/tbear");
            floor = Content.Load<Model>("Resources/Models/Floor/floor");
            floorTexture = Content.Load<Texture2D>("Resources/Textures/seamless_162");
            assaultMuzzleFlash = Content.Load<Texture2D>("Resources/Models/Weapons/muzzle");
            assaultRifleModel = Content.Load<Model>("Resources/Models/Weapons/assaultRifle");
            assaultRifleModel_FPS = Content.Load<Model>("Resources/Models/Weapons/assaultRifleFPS");
            cowboyHat = Content.Load<Model>("Resources/Models/Clothing/CowboyHat/cowboy");
            styleHat = Content.Load<Model>("Resources/Models/Clothing/StyleHat/hat");
            baseballHat = Content.Load<Model>("Resources/Models/Clothing/BaseballHat/baseballhat");
            foolshat = Content.Load<Model>("Resources/Models/Clothing/FoolsHat/foolshat");
            octopusHat = Content.Load<Model>("Resources/Models/Clothing/OctopusHat/octopusHat");
            witchHat = Content.Load<Model>("Resources/Models/Clothing/WitchHat/witchHat");
            signpost = Content.Load<Model>("Resources/Models/Objects/Signpost/signpost");
            carModel = Content.Load<Model>("Resources/Models/Objects/Car/car");
            bulletModel = Content.Load<Model>("Resources/Models/Bullet/bulletModel");
            handgunModel = Content.Load<Model>("Resources/Models/Weapons/Handgun/handgun");
            handgunModel_FPS = Content.Load<Model>("Resources/Models/Weapons/Handgun/handgun_fps");
            healthKit = Content.Load<Model>("Resources/Models/HealthKit/healthKit");
            wallModel = Content.Load<Model>("Resources/Models/Wall/wall");
            zombiePlayer = Content.Load<Model>("Resources/Models/Player/zombie");
            bossZombie = Content.Load<Model>("Resources/Models/Player/bossZombie");
            towerModel = Content.Load<Model>("Resources/Models/Tower/tower");
            bigWallModel = Content.Load<Model>("Resources/Models/4Wall/4wall");

            // SFX & Music //
            jumpSound = Content.Load<SoundEffect>("Resources/Sounds/jump");
            jumpLandSound = Content.Load<SoundEffect>("Resources/Sounds/jump_land");
            runSound = Content.Load<SoundEffect>("Resources/Sounds/run");
            walkSound = Content.Load<SoundEffect>("Resources/Sounds/walk");
            battleIntro = Content.Load<SoundEffect>("Resources/Sounds/battleIntro");
            gameOverSound = Content.Load<SoundEffect>("Resources/Sounds/gameover");
            announcement_321 = Content.Load<SoundEffect>("Resources/Sounds/announcement_321");
            announcement_deathmatch = Content.Load<SoundEffect>("Resources/Sounds/announcement_deathmatch");
            announcement_fight = Content.Load<SoundEffect>("Resources/Sounds/announcement_fight");
            announcement_gameover = Content.Load<SoundEffect>("Resources/Sounds/announcement_gameover");
            assault_empty = Content.Load<SoundEffect>("Resources/Sounds/empty");
            assault_fire = Content.Load<SoundEffect>("Resources/Sounds/fire");
            assault_reload = Content.Load<SoundEffect>("Resources/Sounds/reload");
            playerHitSound = Content.Load<SoundEffect>("Resources/Sounds/playerHit");
            menuItemChange = Content.Load<SoundEffect>("Resources/Sounds/misc_menu");
            menuItemSelect = Content.Load<SoundEffect>("Resources/Sounds/misc_menu_3");
            inGameMusic = Content.Load<SoundEffect>("Resources/Sounds/Mistake the Getaway");
            introSound = Content.Load<SoundEffect>("Resources/Sounds/introSound");
            handgun_fire = Content.Load<SoundEffect>("Resources/Sounds/handgun_fire");
            handgun_reload = Content.Load<SoundEffect>("Resources/Sounds/handgun_reload");
            getHealth = Content.Load<SoundEffect>("Resources/Sounds/getHealth");
            healing = Content.Load<SoundEffect>("Resources/Sounds/healing");
            weaponPickupSound = Content.Load<SoundEffect>("Resources/Sounds/weaponPickup");
            waveComplete = Content.Load<SoundEffect>("Resources/Sounds/waveComplete");

            // Skybox //
            skybox = new Skybox("Resources/Skyboxes/DayMountain", Content);

            // NPR! //
            Effect e = Content.Load<Effect>("Resources/CartoonEffect");
            postprocessEffect = Content.Load<Effect>("Resources/PostprocessEffect");

            // Change Model Effects from BasicEffect to Effect //

            Game1.ChangeEffectUsedByModel(Game1.playerModel, e);
            Game1.ChangeEffectUsedByModel(Game1.tbear, e);
            Game1.ChangeEffectUsedByModel(Game1.floor, e);
            Game1.ChangeEffectUsedByModel(Game1.assaultRifleModel, e);
            Game1.ChangeEffectUsedByModel(cowboyHat, e);
            Game1.ChangeEffectUsedByModel(styleHat, e);
            Game1.ChangeEffectUsedByModel(baseballHat, e);
            Game1.ChangeEffectUsedByModel(foolshat, e);
            Game1.ChangeEffectUsedByModel(octopusHat, e);
            Game1.ChangeEffectUsedByModel(witchHat, e);
            Game1.ChangeEffectUsedByModel(signpost, e);
            Game1.ChangeEffectUsedByModel(carModel, e);
            Game1.ChangeEffectUsedByModel(bulletModel, e);
            Game1.ChangeEffectUsedByModel(handgunModel, e);
            Game1.ChangeEffectUsedByModel(healthKit, e);
            Game1.ChangeEffectUsedByModel(wallModel, e);
            Game1.ChangeEffectUsedByModel(zombiePlayer, e);
            Game1.ChangeEffectUsedByModel(bossZombie, e);
            Game1.ChangeEffectUsedByModel(towerModel, e);
            Game1.ChangeEffectUsedByModel(bigWallModel, e);

            // END //

            pp = graphics.GraphicsDevice.PresentationParameters;

            // Both targets match the back buffer size and formats so the scene pass and the normal
            // and depth pass line up pixel for pixel in the post process.
            sceneRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false,
                                                    pp.BackBufferFormat, pp.DepthStencilFormat);
            normalDepthRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight,
                                                    false, pp.BackBufferFormat, pp.DepthStencilFormat);

            // Particle Effects //

            textures = new List<Texture2D>()
            {
                Content.Load<Texture2D>("Resources/Particles/fire"),
            };
            battleParticles = new Gameplay.Effects.BattleParticles(GraphicsDevice);
            battleSmoke = new Gameplay.Effects.BattleSmoke(GraphicsDevice);
            arena = new Gameplay.Effects.Arena();
        }

        /// <summary>
        /// Swaps every BasicEffect in the model for a clone of the given effect so the model can be
        /// drawn with the outline techniques.
        /// </summary>
        private static void ChangeEffectUsedByModel(Model model, Effect replacementEffect)
        {
            // Stores all Effects used in the model from BasicEffect to our new replacementEffect.
            Dictionary<Effect, Effect> CachedEffects = new Dictionary<Effect, Effect>();

            foreach (ModelMesh mesh in model.Meshes)
            {
                // The loop casts every effect to BasicEffect, so a model whose meshes use any
                // other effect type throws here.
                foreach (BasicEffect oldEffect in mesh.Effects)
                {
                    if (CachedEffects.ContainsKey(oldEffect) == false)
                    {
                        // Each material gets its own clone so its texture settings do not
                        // overwrite those of other materials using the same cartoon effect.
                        Effect newEffect = replacementEffect.Clone();

                        // Only the texture and its enabled flag are carried over; other
                        // BasicEffect settings such as colours and lighting are dropped.
                        newEffect.Parameters["Texture"].SetValue(oldEffect.Texture);
                        newEffect.Parameters["TextureEnabled"].SetValue(oldEffect.TextureEnabled);
                        CachedEffects.Add(oldEffect, newEffect);
                    }
                }

                foreach (ModelMeshPart meshParts in mesh.MeshParts)
                {
                    // Each part is looked up by its current effect, so this must run only once per
                    // model: a second pass would find cloned effects that are not keys and throw.
                    meshParts.Effect = CachedEffects[meshParts.Effect];
                }
            }
        }
        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Exit Check //
            if (ExitGame == true)
                Exit();

            // Get Game Time //
            pubGameTime = gameTime;

            // Key States //
            keyState = Keyboard.GetState();

            // Updates //
            if (gametype == GameType.Splash)
            {
                // Update Splash Screen //
                splashMenu.Update(gameTime);
            }
            else if (gametype == GameType.Menu)
            {
                // Update Main Menu //
                mainMenu.Update(gameTime);
            }
            else if (gametype == GameType.Lobby)
            {
                // Update Lobby //
                lobbyMenu.Update(gameTime);
            }
            else if (gametype == GameType.Game)
            {
                // Update Game //
                gamePlay.Update(gameTime);
            }

            // The base call updates registered components, including gamer services, which must
            // run every frame.
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Each screen's draw runs after this clear, so any screen that draws nothing leaves
            // the plain clear colour.
            GraphicsDevice.Clear(Color.CornflowerBlue);

            // Draws //
            if (gametype == GameType.Splash)
            {
                // Draw Splash Screen //
                splashMenu.Draw(gameTime, spriteBatch, viewWidth, viewHeight, logo, GraphicsDevice);
            }
            else if (gametype == GameType.Menu)
            {
                // Draw Main Menu //
                mainMenu.Draw(gameTime, spriteBatch, viewWidth, viewHeight, mainLogo, GraphicsDevice, Font1);
            }
            else if (gametype == GameType.Lobby)
            {
                // Draw Lobby //
                lobbyMenu.Draw(gameTime, spriteBatch, viewWidth, viewHeight, mainLogo, GraphicsDevice, Font1);
            }
            else if (gametype == GameType.Game)
            {
                // Draw Game //
                gamePlay.Draw(gameTime, spriteBatch, viewWidth, viewHeight, GraphicsDevice, Font1, playerModel);
            }

            // Calling the base after the screen draws lets components such as the gamer services
            // overlay draw on top.
            base.Draw(gameTime);
        }
    }
}
