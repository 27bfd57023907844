/*
 * Tests Autosaver's save file, a single line of eleven space-separated fields under the test HOME,
 * by writing lines, loading them and reading back what saveGame writes. Each test copies the file
 * first and loads the copy back in finally, then returns to the main menu, so the shared game
 * keeps its settings.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Snakes.Tests
{
    [Collection("Game")]
    public class SaveTests
    {
        /// <summary>
        /// A complete line loaded before each case, so a line that is rejected can be seen to leave
        /// these values in place.
        /// </summary>
        private const string Known = "1 1 0 -1 -1 -1 -1 0 5 5 1";
        private readonly GameFixture game;

        public SaveTests(GameFixture game)
        {
            this.game = game;
            game.toMainMenu();
        }

        /// <summary>The file the start created under the local application data of the test's HOME.</summary>
        private static string SaveFile
        {
            // The path is built from the fixture's HOME with XDG_DATA_HOME cleared, which puts the
            // data folder at HOME/.local/share.
            get { return Path.Combine(GameFixture.Home, ".local", "share", "DuelTheArtOfCombat", Gamer.SignedInGamers[PlayerIndex.One].Gamertag + ".duelsavegame.sav"); }
        }

        private void openFromMainMenu(string tooltip)
        {
            for (int i = 0; i < 7 && !game.Screen.Contains(tooltip); i++)
            {
                game.press("Down");
            }
            game.press("RightControl");
        }

        /// <summary>Reads a line (null: no file, as for a new gamertag) as the start's device choice does.</summary>
        private static void load(string line)
        {
            if (line == null)
            {
                // No file stands for a gamertag that has never saved.
                File.Delete(SaveFile);
            }
            else
            {
                File.WriteAllText(SaveFile, line + "\n");
            }
            Autosaver.loadGame();
        }

        /// <summary>The settings as saveGame writes them.</summary>
        private static string saved()
        {
            Autosaver.saveGame();
            // Trim drops the trailing newline so the line compares to the expected string.
            return File.ReadAllText(SaveFile).Trim();
        }

        [Fact]
        public void OptionsAndStoryProgressAreSavedAndReadBackOnTheNextStart()
        {
            string before = File.ReadAllText(SaveFile);
            try
            {
                MusicManager.Get.UserMusicVolume = 0.3f;
                // As a won first story level leaves it (StoryMode.endGame).
                StoryMode.Get.UnlockedLevels = 2;
                openFromMainMenu("Set up music");
                Assert.IsType<OptionsMenu>(game.Game.CurrentMenu);
                // Right on the music volume row raises it; on another row Left undoes it.
                for (int row = 0; row < 4 && MusicManager.Get.UserMusicVolume < 0.35f; row++)
                {
                    game.press("Right");
                    if (MusicManager.Get.UserMusicVolume < 0.35f)
                    {
                        game.press("Left");
                        game.press("Down");
                    }
                }
                game.press("RightShift");

                string[] fields = File.ReadAllText(SaveFile).Split(' ');
                Assert.Equal("2", fields[1]);
                // Leaving options saves; field 1 holds the 2 unlocked levels and field 8 the music
                // volume in tenths, 0.3 plus one 0.1 step giving 4.
                Assert.Equal("4", fields[8]);

                // The next start: settings as before loading, then the PC start chooses the device.
                MusicManager.Get.UserMusicVolume = 0.5f;
                StoryMode.Get.UnlockedLevels = 1;
                game.toMainMenu();
                // Setting OpenDeviceSelector and running a frame makes the game load the save as
                // its start does.
                game.Game.OpenDeviceSelector = true;
                game.run(1);

                openFromMainMenu("Set up music");
                Assert.Contains("Music volume:\n40%", game.Screen);
                game.press("RightShift");
                openFromMainMenu("Defeat waves of enemies");
                Assert.IsType<NewGameMenu>(game.Game.CurrentMenu);
                // Continue appears in the new game menu because the file restored two unlocked
                // levels.
                Assert.Contains("Continue", game.Screen);
            }
            finally
            {
                load(before.Trim());
                game.toMainMenu();
            }
        }

        [Theory]
        [InlineData(null, "0 1 -1 -1 -1 -1 -1 0 6 6 1")]
        [InlineData("2 3 1 4 0 6 3 1 3 8 0", "2 3 1 4 0 6 3 1 3 8 0")]
        [InlineData("2 1 1 4 0 6 3 1 3 8", Known)]
        [InlineData("2 1 1 4 x 6 3 1 3 8 0", Known)]
        [InlineData("", Known)]
        public void TheSaveLineSetsAllElevenFieldsOrNone(string line, string expected)
        {
            string before = File.ReadAllText(SaveFile);
            try
            {
                load(Known);
                load(line);
                // With no file, loading writes the default line itself, and the next assert checks
                // that file before saveGame rewrites it.
                if (line == null)
                {
                    Assert.Equal(expected, File.ReadAllText(SaveFile).Trim());
                }
                Assert.Equal(expected, saved());
            }
            finally
            {
                load(before.Trim());
                game.toMainMenu();
            }
        }
    }
}
