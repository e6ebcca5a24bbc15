using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BattleCubes.Tests
{
    /// <summary>
    /// The real Game1, stepped by the tests: Update and Draw are called with a game time the test
    /// chooses, so a countdown of seconds takes a few steps.
    /// </summary>
    public class TestGame : Game1
    {
        TimeSpan total;

        /// <summary>
        /// MonoGame's own keyboard state: the list of pressed keys that its SDL loop keeps.
        /// </summary>
        static List<Keys> PressedKeys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// As MonoGame's own loop does before each update: hands SDL's window, keyboard and mouse
        /// events to the platform.
        /// </summary>
        void PumpEvents()
        {
            if (pumpEvents == null)
            {
                object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
                pumpEvents = (Action)platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance)
                    .CreateDelegate(typeof(Action), platform);
            }
            pumpEvents();
        }

        Action pumpEvents;

        public void Step(int milliseconds = 16, int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                PumpEvents();
                TimeSpan elapsed = TimeSpan.FromMilliseconds(milliseconds);
                total += elapsed;
                Update(new GameTime(total, elapsed));
            }
        }

        public void Frame()
        {
            BeginDraw();
            Draw(new GameTime(total, TimeSpan.FromMilliseconds(16)));
            EndDraw();
        }

        /// <summary>
        /// Draws a frame and reads the back buffer before it is presented.
        /// </summary>
        public Color[] Screenshot()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            Color[] pixels = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
            BeginDraw();
            Draw(new GameTime(total, TimeSpan.FromMilliseconds(16)));
            GraphicsDevice.GetBackBufferData(pixels);
            EndDraw();
            return pixels;
        }

        public void Hold(Keys key)
        {
            if (!PressedKeys.Contains(key))
                PressedKeys.Add(key);
        }

        public void Release(Keys key)
        {
            PressedKeys.Remove(key);
        }

        /// <summary>
        /// Holds the key for a few updates, then lets it go for a few.
        /// </summary>
        public void Press(Keys key)
        {
            Hold(key);
            Step(16, 3);
            Release(key);
            Step(16, 3);
        }
    }

    /// <summary>
    /// Runs the one game of the test run on a thread of its own, which owns the window and the GL
    /// context; tests hand it their work.
    /// </summary>
    public sealed class GameHost
    {
        static readonly Lazy<GameHost> instance = new Lazy<GameHost>(() => new GameHost());

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        /// <summary>
        /// Where the storage stand-in keeps saves for this run (XDG_DATA_HOME/SavedGames).
        /// </summary>
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "battlecubes-tests-" + Environment.ProcessId);

        TestGame game;

        GameHost()
        {
            Directory.CreateDirectory(DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Thread thread = new Thread(Loop) { IsBackground = true, Name = "Game" };
            thread.Start();
            Post(g => { });
        }

        public static string SaveFile(string gamertag)
        {
            return Path.Combine(DataHome, "SavedGames", "BattleCubesSave", gamertag + ".sav");
        }

        void Loop()
        {
            game = new TestGame();
            game.RunOneFrame();
            // MonoGame's run loop shows the window before its first frame; the pointer can only be
            // warped into a window that is shown.
            Delegate show = (Delegate)typeof(Game).Assembly.GetType("Sdl+Window").GetField("Show").GetValue(null);
            show.DynamicInvoke(game.Window.Handle);
            foreach (Action action in work.GetConsumingEnumerable())
                action();
        }

        /// <summary>
        /// Runs the action on the game's thread and waits for it.
        /// </summary>
        public static void Run(Action<TestGame> action)
        {
            instance.Value.Post(action);
        }

        void Post(Action<TestGame> action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        action(game);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                error.Throw();
        }

        /// <summary>
        /// Back to the title screen as after the splash: no session, fresh screens, one player on
        /// pad one, the game in trial.
        /// </summary>
        public static void ResetToTitle(TestGame game)
        {
            if (Game1.netCode.networkSession != null)
                Game1.netCode.networkSession.Dispose();
            Game1.netCode.networkSession = null;
            Guide.SimulateTrialMode = true;
            Controller.playerOne = Controller.playerTwo = PlayerIndex.One;
            Game1.mainMenu = new Menu.MainMenu();
            Game1.mainMenu.Initialize();
            Game1.lobbyMenu = new Menu.Lobby();
            Game1.gamePlay = new Gameplay.Gameplay();
            Game1.gametype = Game1.GameType.Menu;
            game.Step();
        }

        /// <summary>
        /// Title, then Enter to start as Player1: the main menu, in trial or, by the test's own
        /// call, as the full version.
        /// </summary>
        public static void MainMenu(TestGame game, bool trial = true)
        {
            ResetToTitle(game);
            Guide.SimulateTrialMode = trial;
            game.Press(Keys.Enter);
        }

        /// <summary>
        /// Main menu, Host, Host System Link: the lobby of a new session.
        /// </summary>
        public static void HostSystemLink(TestGame game, bool trial = true)
        {
            MainMenu(game, trial);
            Choose(game, 1);
            Choose(game, 1);
            game.Frame();
        }

        /// <summary>
        /// A second profile on pad two joins the lobby and readies, as its Start presses would.
        /// </summary>
        public static void AddPlayerTwo(TestGame game)
        {
            if (Gamer.SignedInGamers[PlayerIndex.Two] == null)
                Guide.ShowSignIn(1, false);
            Controller.playerTwo = PlayerIndex.Two;
            Game1.netCode.networkSession.AddLocalGamer(Gamer.SignedInGamers[PlayerIndex.Two]);
            game.Step();
            Game1.netCode.networkSession.LocalGamers[1].IsReady = true;
        }

        /// <summary>
        /// Moves down from the first entry of the menu shown to the given one and picks it.
        /// </summary>
        public static void Choose(TestGame game, int entry)
        {
            for (int i = 0; i < entry; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
        }

        /// <summary>
        /// From the lobby: Enter readies, the host starts the round and the lobby builds it.
        /// </summary>
        public static void StartRound(TestGame game)
        {
            game.Press(Keys.Enter);
            game.Step(16, 2);
        }
    }
}
