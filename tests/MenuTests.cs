/*
 * Drives the shared game through its menus by queueing key lines in the fixture and running
 * frames, then checks the current menu and mode and the text of the last drawn screen. Each
 * constructor returns to the main menu over the demo, so every test starts from the same state,
 * and tests that change shared settings (debug flags, volumes, trial mode) put them back in
 * finally blocks. Options are found by their tooltip text rather than by position, and private
 * fields are read through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Snakes.Tests
{
    /// <summary>
    /// Joining the "Game" collection gives this class the one GameFixture, and xUnit does not run
    /// classes of one collection in parallel, so tests never drive the game at the same time.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
            // A test that ended inside a duel, the pause menu or the options menu would otherwise
            // leave the next test starting there.
            game.toMainMenu();
        }

        /// <summary>Moves down to the option whose tooltip shows.</summary>
        private void moveTo(string tooltip)
        {
            // Down wraps at the last option, so the loop keeps cycling; the seven-press bound ends
            // a missing tooltip in the failing assert below instead of an endless loop.
            for (int i = 0; i < 7 && !game.Screen.Contains(tooltip); i++)
            {
                game.press("Down");
            }
            Assert.Contains(tooltip, game.Screen);
        }

        /// <summary>Accepts the option whose tooltip shows, past the pause menu's guard.</summary>
        private void choose(string tooltip)
        {
            moveTo(tooltip);
            // Thirty frames is more than the pause menu's 24-frame accept guard, so the accept
            // below is not dropped there; on other menus the wait only idles.
            game.run(30);
            // press holds the key for one frame and releases it the next, so the menu sees a
            // single accept.
            game.press("RightControl");
        }

        private static T field<T>(object target, string name)
        {
            // Only non-public instance fields of the runtime type are found; a wrong name makes
            // GetField return null and the call throw, and the unboxing cast must match the
            // field's exact type.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private void optionsRow(int row)
        {
            // Rows used here are 0 for the music set, 1 and 2 for music and sound volume and 3 for
            // vibrations; the loop stops once activeItem equals the row, and if four presses do
            // not reach it nothing fails at this point.
            for (int i = 0; i < 4 && field<int>(OptionsMenu.Get, "activeItem") != row; i++)
            {
                game.press("Down");
            }
        }

        /// <summary>Duel Mode, the first level, keyboard schemes 1 and 0 join and get ready.</summary>
        private List<Player> startDuel()
        {
            // The second RightControl accepts the screen that follows Duel Mode with its first
            // entry, which the next assert expects to lead to the players setup.
            choose("Play standard human vs");
            game.press("RightControl");
            Assert.IsType<PlayersSetupMenu>(game.Game.CurrentMenu);
            // Ten frames after each press let the setup menu react before the next key arrives.
            foreach (string key in new[] { "RightControl", "Tab", "Tab", "RightControl" })
            {
                game.press(key);
                game.run(10);
            }
            // The duel loads on its own thread, so the wait covers loading and the menu closing,
            // up to 600 frames.
            game.runUntil(() => game.Game.CurrentMode is CustomMode && !game.Game.IsLoading && game.Game.CurrentMenu == null, 600);
            Assert.Equal(2, game.Game.Level.Players.Count);
            // The live player list is returned, so callers see positions and deaths as later
            // frames change them.
            return game.Game.Level.Players;
        }

        /// <summary>
        /// Both back (RightShift) and accept (RightControl) leave the controls screen.
        /// </summary>
        [Theory]
        [InlineData("RightShift")]
        [InlineData("RightControl")]
        public void HowToPlayShowsTheControlsAndReturnsToTheMainMenu(string key)
        {
            choose("Display game controls");
            Assert.IsType<ControlsMenu>(game.Game.CurrentMenu);
            Assert.Contains("[UI/pad/pad]", game.Screen);

            game.press(key);

            Assert.IsType<MainMenu>(game.Game.CurrentMenu);
            Assert.Contains("Story Mode", game.Screen);
        }

        [Fact]
        public void OptionsChangeMusicSetAndVibrationAndBackAsksForASave()
        {
            choose("Set up music, sound and");
            Assert.IsType<OptionsMenu>(game.Game.CurrentMenu);
            optionsRow(0);
            // Rock is the starting set; Right moves to Electronic, which must start playing at
            // once, and Left goes back.
            Assert.Contains("Music:\nRock", game.Screen);

            game.press("Right");
            Assert.Contains("Music:\nElectronic", game.Screen);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.Contains("Electronic", MediaPlayer.Song.Name);
            game.press("Left");
            Assert.Contains("Music:\nRock", game.Screen);

            optionsRow(3);
            game.press("Right");
            // Vibrations has two values, so Right turns them off and Left turns them back on, each
            // reflected in Controller.VibrationsEnabled.
            Assert.Contains("Vibrations:\nOff", game.Screen);
            Assert.False(Controller.VibrationsEnabled);
            game.press("Left");
            Assert.True(Controller.VibrationsEnabled);

            // The key is queued and run one frame at a time, instead of with press, to see that
            // leaving options first flags a save and only the next frame shows the main menu.
            game.keys("RightShift", "");
            game.run(1);
            Assert.True(Autosaver.SaveNeeded);
            game.run(1);
            Assert.IsType<MainMenu>(game.Game.CurrentMenu);
        }

        [Fact]
        public void BuyFullGameShowsTheNotPrivilegedMessageAndTrialModeStaysOn()
        {
            // In trial mode with the test profile, buying shows a message and leaves trial mode
            // and the lock as they were.
            choose("Unlock all 19 weapons");

            Assert.IsType<MessageMenu>(game.Game.CurrentMenu);
            Assert.Contains("Current profile is not privileged to buy.", game.Screen);
            Assert.True(Guide.IsTrialMode);

            game.press("RightControl");

            Assert.IsType<MainMenu>(game.Game.CurrentMenu);
            Assert.Contains("Buy full game", game.Screen);
            Assert.False(game.Game.IsFullGameUnlocked);
        }

        [Fact]
        public void PauseMenuInADuelOpensHowToPlayAndOptionsResumesAndExits()
        {
            startDuel();

            // Escape during play opens the pause menu and pauses the game.
            game.press("Escape");
            Assert.IsType<PauseMenu>(game.Game.CurrentMenu);
            Assert.True(game.Game.IsPaused);
            foreach (string option in new[] { "Resume game", "How to play", "Options", "Exit" })
            {
                Assert.Contains(option, game.Screen);
            }

            // From the pause menu, How to play and Options return to the pause menu on back, not
            // to the main menu.
            choose("Display game controls");
            Assert.IsType<ControlsMenu>(game.Game.CurrentMenu);
            game.press("RightShift");
            Assert.IsType<PauseMenu>(game.Game.CurrentMenu);

            choose("Set up music, sound and");
            Assert.IsType<OptionsMenu>(game.Game.CurrentMenu);
            game.press("RightShift");
            Assert.IsType<PauseMenu>(game.Game.CurrentMenu);

            // Resuming closes the menu and unpauses while the duel mode stays current.
            choose("Continue current game.");
            Assert.Null(game.Game.CurrentMenu);
            Assert.False(game.Game.IsPaused);
            Assert.IsType<CustomMode>(game.Game.CurrentMode);

            game.press("Escape");
            choose("Abandon current game");
            // Abandoning loads the demo on its thread, so the test waits for the main menu, the
            // demo mode and the end of loading together.
            game.runUntil(() => game.Game.CurrentMenu is MainMenu && game.Game.CurrentMode is DemoMode && !game.Game.IsLoading, 600);
            Assert.False(game.Game.IsPaused);
        }

        [Fact]
        public void DebugKeysWorkInADuel()
        {
            List<Player> players = startDuel();
            try
            {
                // C brings the players together: their positions end within 0.5 of each other.
                game.press("C");
                Assert.True(Vector2.Distance(players[0].Position, players[1].Position) < 0.5f);

                // T kills the second player only; the first stays alive.
                game.press("T");
                Assert.False(players[0].IsDead);
                Assert.True(players[1].IsDead);

                // Each pair of keys moves its value up then down.
                var pairs = new (string up, string down, Func<float> value)[]
                {
                    ("O", "I", () => game.Game.SpeedChange),
                    ("N", "M", () => field<float>(game.Game, "zoom")),
                    ("H", "J", () => field<float>(game.Game, "screenRotateY")),
                    ("K", "L", () => field<float>(game.Game, "screenRotateX")),
                    ("G", "F", () => CommonTools.AdjustmentFloat),
                };
                // Four downs against two ups leave each value below its start, two steps under
                // when every press moves it by the same amount.
                foreach (var pair in pairs)
                {
                    float before = pair.value();
                    game.keys(pair.up, pair.up, "");
                    // One frame per queued line, the empty line being the frame that releases the
                    // key.
                    game.run(3);
                    Assert.True(pair.value() > before, pair.up);
                    game.keys(pair.down, pair.down, pair.down, pair.down, "");
                    game.run(5);
                    Assert.True(pair.value() < before, pair.down);
                }
                // The adjustment float is drawn with its current value, so the text must match it
                // exactly.
                Assert.Contains("Adjustment float: " + CommonTools.AdjustmentFloat, game.Screen);

                foreach (string key in new[] { "Z", "V", "B", "X" })
                {
                    game.press(key);
                }
                // After the four toggles all four Debug flags are on, the game UI is off and the
                // second player has no viewport.
                Assert.True(Debug.drawSafeArea && Debug.drawNavNodes && Debug.doBloodTest && Debug.miniMapPreparation);
                Assert.False(game.Game.GameUI.Enabled);
                Assert.False(players[1].HasViewport);
                // Exactly one line of the screen may start with "Lives left".
                Assert.Single(game.Screen.Split('\n'), line => line.StartsWith("Lives left"));
            }
            finally
            {
                // These are shared by the one game, so they are reset even when an assert fails;
                // otherwise every later test would run with debug drawing, hidden UI or a changed
                // speed.
                Debug.drawSafeArea = Debug.drawNavNodes = Debug.doBloodTest = Debug.miniMapPreparation = false;
                game.Game.GameUI.Enabled = true;
                game.Game.SpeedChange = 1f;
                CommonTools.AdjustmentFloat = CommonTools.AdjustmentFloatInitValue;
                game.toMainMenu();
            }
        }

        /// <summary>Up from the first option wraps to the last, Down from the last back to the first.</summary>
        [Theory]
        [InlineData(false, "Defeat waves of enemies", "Return to Dashboard.")]
        [InlineData(true, "Continue current game.", "Abandon current game")]
        public void MenusWrapAroundAtBothEnds(bool pause, string first, string last)
        {
            if (pause)
            {
                // Clearing the menu lets Escape open the pause menu over the demo, without
                // starting a duel.
                game.Game.setCurrentMenu(null);
                game.press("Escape");
            }

            moveTo(first);

            // Up from the first option must show the last option's tooltip, and Down from there
            // the first again.
            game.press("Up");
            Assert.Contains(last, game.Screen);
            game.press("Down");
            Assert.Contains(first, game.Screen);
        }

        /// <summary>The pause menu ignores accept until it has been open 0.4 s (24 frames).</summary>
        [Theory]
        [InlineData(20, false)]
        [InlineData(24, true)]
        public void PauseMenuIgnoresAcceptInItsFirstFourTenthsOfASecond(int frames, bool resumes)
        {
            game.Game.setCurrentMenu(null);
            game.press("Escape");
            Assert.IsType<PauseMenu>(game.Game.CurrentMenu);

            // Twenty frames of waiting stay inside the 24-frame guard, so the accept is dropped
            // and the game stays paused; twenty-four already cover it and the accept resumes.
            game.run(frames);
            game.press("RightControl");

            Assert.Equal(resumes, game.Game.CurrentMenu == null);
            Assert.Equal(!resumes, game.Game.IsPaused);
        }

        /// <summary>Music (row 1) and sound (row 2) volume step by 10% and stay within 0% to 100%.</summary>
        [Theory]
        [InlineData(1, "Music volume:")]
        [InlineData(2, "Sound volume:")]
        public void VolumeStepsByTenPercentWithinItsBounds(int row, string label)
        {
            // Row 1 reads the music volume and row 2 the sound volume, so one test body serves
            // both theory cases.
            Func<float> volume = () => row == 1 ? MusicManager.Get.UserMusicVolume : SoundManager.Get.UserSoundVolume;
            float start = volume();
            try
            {
                choose("Set up music, sound and");
                optionsRow(row);

                game.press("Right");
                // Four decimal places absorb float error, as 0.1 steps do not add up exactly.
                Assert.Equal(start + 0.1f, volume(), 4);
                // Twelve steps are more than the ten that span 0% to 100% from any start, so the
                // extra presses check the clamp.
                for (int i = 0; i < 12; i++)
                {
                    game.press("Right");
                }
                // The clamp must land on exactly 1, not a sum of steps near it.
                Assert.Equal(1f, volume());
                Assert.Contains(label + "\n100%", game.Screen);
                for (int i = 0; i < 12; i++)
                {
                    game.press("Left");
                }
                Assert.Equal(0f, volume());
                Assert.Contains(label + "\n0%", game.Screen);
                if (row == 1)
                {
                    // A music volume of 0% must reach the media player itself.
                    Assert.Equal(0f, MediaPlayer.Volume);
                }
            }
            finally
            {
                // Restoring in finally keeps a failed step from leaving the shared game at 0% or
                // 100% for later tests.
                MusicManager.Get.UserMusicVolume = SoundManager.Get.UserSoundVolume = start;
            }
        }

        /// <summary>
        /// Trial mode keeps the buy entry and the locked levels; without it the main menu drops the
        /// entry (for good, in its singleton, so a fresh one is made after) and the levels open.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TrialModeDecidesTheBuyEntryAndTheLevelLock(bool trial)
        {
            try
            {
                // The simulated flag drives Guide.IsTrialMode, and the two frames let the game and
                // the main menu pick up the change.
                Guide.SimulateTrialMode = trial;
                game.run(2);
                Assert.Equal(!trial, game.Game.IsFullGameUnlocked);
                Assert.Equal(trial, game.Screen.Contains("Buy full game"));
                Assert.Contains("Quit", game.Screen);

                choose("Play standard human vs");
                // Two Right presses on the next screen reach an entry that shows the buy text only
                // in trial mode.
                game.press("Right");
                game.press("Right");
                Assert.Equal(trial, game.Screen.Contains("Buy full game"));
                game.press("RightShift");
                Assert.IsType<MainMenu>(game.Game.CurrentMenu);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                // Reloading rebuilds the main menu singleton, which brings back the buy entry
                // dropped in the non-trial case.
                MainMenu.loadContent();
                game.toMainMenu();
            }
        }
    }
}
