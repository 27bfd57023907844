using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Snakes.Tests
{
    /// <summary>
    /// The game is a process-wide singleton, so every test that drives it shares this one
    /// instance: it is started once, with HOME in a temporary folder, and run frame by frame.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "snakes-tests-" + Guid.NewGuid().ToString("N"));

        public SnakesGame Game { get; private set; }

        public GameFixture()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // A failed assertion must fail its test, not end the test process.
            Trace.Listeners.Clear();
            Console.SetOut(TextWriter.Null);
            // The AI, spawn points and loadouts draw on the game's random numbers: a fixed seed
            // gives every run the same fights.
            typeof(SnakesGame).GetField("random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new Random(1));
            Game = new SnakesGame();
            runUntil(() => !Game.IsLoading && Game.CurrentMenu is MainMenu, 3000);
        }

        /// <summary>Queues lines of keys, as on standard input.</summary>
        public void keys(params string[] lines)
        {
            foreach (string line in lines)
            {
                Keyboard.Feed(line);
            }
        }

        /// <summary>Runs frames; while a mode loads on its thread, waits for it.</summary>
        public void run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                waitForLoading();
                Game.Tick();
            }
        }

        public void runUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                waitForLoading();
                Game.Tick();
            }
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
        }

        /// <summary>Presses a key for one frame, then lets one frame pass with it up.</summary>
        public void press(string key)
        {
            keys(key, "");
            run(2);
        }

        /// <summary>What was drawn in the last frame, as the screen text shows it.</summary>
        public string Screen
        {
            get { return string.Join("\n", Microsoft.Xna.Framework.Graphics.Screen.LastFrame); }
        }

        /// <summary>Back to the main menu with the demo behind it, as leaving a game does.</summary>
        public void toMainMenu()
        {
            Game.IsPaused = false;
            Game.EnterGame();
            runUntil(() => !Game.IsLoading && Game.CurrentMenu is MainMenu, 3000);
            run(2);
        }

        private void waitForLoading()
        {
            for (int wait = 0; Game.IsLoading && wait < 2000; wait++)
            {
                Thread.Sleep(5);
                if (Game.IsLoading)
                {
                    Game.Tick();
                }
            }
        }

        public void Dispose()
        {
            Game.Exit();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
