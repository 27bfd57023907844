/*
 * Drives story mode through the shared GameFixture by pressing keys and running frames, then
 * checks the open menu, the screen text and the StoryMode state. Each test starts at the main
 * menu. newStory walks the menus into the first level's tutorial, and then either
 * skipTutorialAndWinLevel plays the level out or endLevel forces its end. The tests cover
 * unlocking levels, perk and weapon grants, trial limits, wave sizes and the order of the tutorial
 * steps. Tests that change Guide.SimulateTrialMode set it back to true in a finally block, because
 * the next test in the collection sees the same game.
 */
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Snakes.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time and gives them the same GameFixture, so
    /// menus, story progress and the trial flag left by one test are what the next one starts from.
    /// </summary>
    [Collection("Game")]
    public class StoryTests
    {
        private readonly GameFixture game;

        public StoryTests(GameFixture game)
        {
            this.game = game;
            // Each test begins at the main menu, whatever the previous test left open.
            game.toMainMenu();
        }

        /// <summary>
        /// Reads StoryMode.Get again on every use instead of keeping a copy.
        /// </summary>
        private StoryMode story { get { return StoryMode.Get; } }

        /// <summary>Presses Down until the screen shows the text, then accepts (keyboard scheme 1).</summary>
        private void choose(string text)
        {
            // The check comes before each press, so nothing is pressed when the text is already
            // shown; after eight presses without it, the assert below fails.
            for (int i = 0; i < 8 && !game.Screen.Contains(text); i++)
            {
                game.press("Down");
            }
            Assert.Contains(text, game.Screen);
            // Accepting only after the assert means a missing option fails the test instead of
            // accepting whatever option is highlighted.
            game.press("RightControl");
        }

        /// <summary>Main menu, Story Mode, (New game,) Beginner, the intro, into the first level.</summary>
        private void newStory()
        {
            choose("Defeat waves of enemies");
            // When the New game / Continue menu is not shown, the difficulty menu is expected to
            // follow directly.
            if (game.Game.CurrentMenu is NewGameMenu)
            {
                choose("Start new game");
            }
            Assert.IsType<DifficultyChoiceMenu>(game.Game.CurrentMenu);
            choose("You should start with");
            Assert.IsType<LevelIntroMenu>(game.Game.CurrentMenu);
            Assert.Contains("It all started one day", game.Screen);
            game.press("RightControl");
            // Waits until TutorialMode is current with no menu open, then runs 70 more frames
            // before the caller's first key.
            game.runUntil(() => game.Game.CurrentMode is TutorialMode && game.Game.CurrentMenu == null, 600);
            game.run(70);
        }

        private void skipTutorialAndWinLevel()
        {
            // RightShift is the key that skips the tutorial at this prompt; afterwards the mode
            // must be StoryMode.
            game.runUntil(() => game.Screen.Contains("Press A to continue or B to skip"), 200);
            game.press("RightShift");
            Assert.IsType<StoryMode>(game.Game.CurrentMode);
            // the PC debug key T kills the AI enemies of each wave
            for (int i = 0; i < 40 && !story.HasEnded; i++)
            {
                game.press("T");
                game.run(150);
            }
            // Forty rounds of 150 frames give the waves up to 6000 frames to end in a win.
            Assert.True(story.HasEnded && story.Win);
        }

        /// <summary>A running level of the story, on the given level, ended by endGame.</summary>
        private void endLevel(int unlocked, int active, bool win)
        {
            // Sets the progress directly, so any level and unlock count can be ended without
            // playing up to it.
            story.UnlockedLevels = unlocked;
            story.ActiveLevel = active;
            if (!win)
            {
                // Killing the first player, the human, before endGame makes the level end as a
                // loss.
                game.Game.Level.Players[0].die();
            }
            story.endGame();
            // Two frames let the menu chosen by endGame open and draw before the caller checks the
            // screen.
            game.run(2);
        }

        [Fact]
        public void WinningTheFirstLevelLevelsUpGrantsAPerkAndWeaponsAndUnlocksTheCave()
        {
            newStory();
            skipTutorialAndWinLevel();

            Assert.IsType<StoryLevelUPMenu>(game.Game.CurrentMenu);
            Assert.Contains("Choose new perk:", game.Screen);
            // Down moves to the second perk offered, Higher jumps, which PlayerPerks then holds as
            // HighJump.
            game.press("Down");
            Assert.Contains("Higher jumps", game.Screen);
            game.press("RightControl");
            Assert.Equal(new[] { Player.Perk.HighJump }, story.PlayerPerks);

            Assert.IsType<StoryWeaponsUnlockedMenu>(game.Game.CurrentMenu);
            foreach (string weapon in new[] { "New weapons unlocked!", "Shotgun", "Dynamite", "Flamethrower", "Uzi", "Pistol", "Knife" })
            {
                Assert.Contains(weapon, game.Screen);
            }
            game.press("RightControl");
            Assert.IsType<StoryGameEndedMenu>(game.Game.CurrentMenu);
            Assert.Contains("Next level", game.Screen);
            // Winning level 0 while one level is unlocked raises UnlockedLevels from 1 to 2.
            Assert.Equal(2, story.UnlockedLevels);

            // Backs out twice: from the ended menu to level selection, then from there to the main
            // menu.
            game.press("RightShift");
            Assert.IsType<LevelSelectionMenu>(game.Game.CurrentMenu);
            game.press("RightShift");

            // Story Mode again: Continue lists the unlocked levels, New game clears the progress
            choose("Defeat waves of enemies");
            choose("Continue previous game");
            Assert.IsType<LevelSelectionMenu>(game.Game.CurrentMenu);
            // Right moves to the second entry, The Cave, which is there because two levels are now
            // unlocked.
            game.press("Right");
            Assert.Contains("The Cave", game.Screen);
            game.press("RightShift");
            choose("Defeat waves of enemies");
            choose("Start new game");
            choose("You should start with");
            // Starting a new game resets the unlocks to 1, clears the perks and marks the tutorial
            // as not done.
            Assert.Equal(1, story.UnlockedLevels);
            Assert.Empty(story.PlayerPerks);
            Assert.False(TutorialMode.Get.TutorialDone);
        }

        [Fact]
        public void LosingALevelOffersToTryAgainAndUnlocksNothing()
        {
            newStory();
            // Skips the tutorial prompt and then does nothing, so the human never fights back.
            game.press("RightShift");
            // the human stands still until the enemies of the first waves kill him
            game.runUntil(() => story.HasEnded, 60 * 600);

            Assert.IsType<StoryGameEndedMenu>(game.Game.CurrentMenu);
            Assert.False(story.Win);
            Assert.Contains("Try again", game.Screen);
            Assert.Contains("[UI/defeat]", game.Screen);
            Assert.Equal(1, story.UnlockedLevels);

            game.press("RightControl");
            // The first accept is ignored, so the same menu stays open until 60 more frames have
            // run.
            Assert.IsType<StoryGameEndedMenu>(game.Game.CurrentMenu); // input waits one second after a loss
            game.run(60);
            game.press("RightControl");
            game.run(10);
            Assert.Null(game.Game.CurrentMenu);
            Assert.False(story.HasEnded);
            Assert.False(game.Game.Level.Players[0].IsDead);
        }

        [Theory]
        [InlineData(1, 0, true, 2, typeof(StoryLevelUPMenu))]
        [InlineData(3, 2, true, 4, typeof(StoryLevelUPMenu))]
        [InlineData(2, 0, true, 2, typeof(StoryGameEndedMenu))]
        [InlineData(1, 0, false, 1, typeof(StoryGameEndedMenu))]
        [InlineData(3, 2, false, 3, typeof(StoryGameEndedMenu))]
        public void ALevelUnlocksOnlyAfterWinningTheNewestOne(int unlocked, int active, bool win, int unlockedAfter, System.Type menu)
        {
            newStory();
            game.press("RightShift");
            endLevel(unlocked, active, win);

            Assert.Equal(unlockedAfter, story.UnlockedLevels);
            Assert.IsType(menu, game.Game.CurrentMenu);
            Assert.Equal(win, story.Win);
        }

        [Theory]
        [InlineData(2, new[] { "Shotgun", "Dynamite", "Flamethrower", "Uzi", "Pistol", "Knife" }, "Crossbow")]
        [InlineData(3, new[] { "Sniper Rifle", "Remote Grenade", "Battlehammer" }, "Shotgun")]
        [InlineData(4, new[] { "Rocket Launcher", "Minigun", "Katana" }, "Battlehammer")]
        public void LevelUpGrantsAnUnownedPerkAndTheNewLevelsWeapons(int unlocked, string[] shown, string notShown)
        {
            newStory();
            game.press("RightShift");
            // Because FastWalk is already owned, "Fast movement" is not offered, and the first
            // perk accepted with no Down press is HighJump.
            story.PlayerPerks.Add(Player.Perk.FastWalk);
            endLevel(unlocked - 1, unlocked - 2, true);

            Assert.DoesNotContain("Fast movement", game.Screen);
            game.press("RightControl");
            Assert.Equal(new[] { Player.Perk.FastWalk, Player.Perk.HighJump }, story.PlayerPerks);
            foreach (string weapon in shown)
            {
                Assert.Contains(weapon, game.Screen);
            }
            Assert.DoesNotContain(notShown, game.Screen);

            // the next level's player has the perks and the chosen weapons
            story.PlayerWeapons = new[] { Weapon.Shotgun, Weapon.Pistol, Weapon.Knife }.ToList();
            story.start();
            game.run(2);
            Player player = game.Game.Level.Players[0];
            Assert.True(player.isPerkEnabled(Player.Perk.FastWalk) && player.isPerkEnabled(Player.Perk.HighJump));
            Assert.Equal(3, player.weapons.Count);
        }

        [Theory]
        [InlineData(true, 0, "Next level", 1)]
        [InlineData(true, 1, "Buy full game", 1)]
        [InlineData(false, 1, "Next level", 2)]
        [InlineData(false, 4, "Continue", 5)]
        public void AWonLevelGoesOnOnlyAsFarAsTheTrialAllows(bool trial, int active, string offered, int activeAfterAccept)
        {
            try
            {
                newStory();
                game.press("RightShift");
                Guide.SimulateTrialMode = trial; // after the main menu, which drops its buy option in a full game
                // Unlocking active + 2 levels keeps the won level from being the newest, so no
                // level-up menu comes before the ended menu.
                endLevel(active + 2, active, true);
                Assert.Contains(offered, game.Screen);
                game.press("RightControl");
                Assert.Equal(activeAfterAccept, story.ActiveLevel);
                // The intro menu is expected only when the accept moved the story on; otherwise
                // the ended menu stays open.
                Assert.IsType(activeAfterAccept > active ? typeof(LevelIntroMenu) : typeof(StoryGameEndedMenu), game.Game.CurrentMenu);

                // level selection: the glacier opens only in the full game
                story.ActiveLevel = 0;
                story.UnlockedLevels = 5;
                // With five levels unlocked and the cursor starting at level 0, the two Right
                // presses below reach the third entry.
                game.Game.setCurrentMenu(LevelSelectionMenu.Get);
                game.run(2);
                game.press("Right");
                game.press("Right");
                game.press("RightControl");
                // In trial mode accepting that entry leaves level selection open and shows the
                // purchase text; in the full game it leaves the menu.
                Assert.Equal(trial, game.Game.CurrentMenu is LevelSelectionMenu);
                Assert.Equal(trial, game.Screen.Contains("Buy full game"));
            }
            finally
            {
                // Runs even when an assert fails, so later tests do not start with trial mode
                // switched off.
                Guide.SimulateTrialMode = true;
            }
        }

        /// <summary>Each enemy of a wave takes its own slot: three in the first wave of the tomb, four in the third of the glacier.</summary>
        [Theory]
        [InlineData(3, 1, 3)]
        [InlineData(4, 3, 4)]
        public void EveryEnemyOfAWaveTakesTheField(int level, int wave, int enemies)
        {
            // Counts the living players after index 0, the human, which are taken to be the wave's
            // enemies.
            System.Func<int> living = () => game.Game.Level.Players.Skip(1).Count(p => !p.IsDead);
            try
            {
                newStory();
                game.press("RightShift");
                // Trial mode is off, so accepting the ended menu can move on to levels 3 and 4.
                Guide.SimulateTrialMode = false;
                // A win on level - 1 with level + 1 unlocked leads to the ended menu, whose accept
                // sets ActiveLevel to level.
                endLevel(level + 1, level - 1, true);
                game.press("RightControl");
                Assert.Equal(level, story.ActiveLevel);
                game.press("RightControl");
                Assert.IsType<StoryPlayerSetupMenu>(game.Game.CurrentMenu);
                game.run(10);
                game.press("RightControl");
                // Each earlier wave is waited for until its enemies are alive, then cleared with
                // the debug key T, so the loop stops at the start of the wanted wave.
                for (int i = 1; i < wave; i++)
                {
                    game.runUntil(() => game.Game.CurrentMode is StoryMode && game.Game.CurrentMenu == null && living() > 0, 600);
                    game.press("T");
                }
                game.runUntil(() => game.Game.CurrentMode is StoryMode && game.Game.CurrentMenu == null && living() > 0, 600);
                // Checked right when the first enemies appear, so every enemy of the wave must be
                // on the field together.
                Assert.Equal(enemies, living());
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void TheTutorialWalksThroughItsStepsInOrder()
        {
            newStory();
            // Each pair is the hint text to wait for and the key that completes that step, in the
            // order the tutorial shows them.
            string[][] steps =
            {
                new[] { "Press A to continue", "RightControl" },
                new[] { "walk left/right", "Right" },
                new[] { "aim up/down", "Up" },
                new[] { "aim using right stick", "Down" },
                new[] { "press right trigger", "RightControl" },
                new[] { "attack by pressing Y", "RightControl" },
                new[] { "switch your current weapon", "OemCloseBrackets" },
                new[] { "Press left trigger to jump", "RightShift" },
                new[] { "jump by pressing B", "RightShift" },
                new[] { "aim upwards", "Up" },
                new[] { "throw the rope", "Enter" },
                new[] { "release the rope", "RightShift" },
                new[] { "throw the rope by pressing left stick", "Enter" },
            };
            foreach (string[] step in steps)
            {
                game.runUntil(() => game.Screen.Contains(step[0]), 200);
                // Waits 65 more frames and checks the hint is still shown before pressing.
                game.run(65);
                Assert.Contains(step[0], game.Screen);
                // For "aim upwards" the Up key is passed 90 times and 90 frames run; every other
                // step passes its key once and runs 2 frames.
                game.keys(Enumerable.Repeat(step[1], step[0] == "aim upwards" ? 90 : 1).ToArray());
                game.run(step[0] == "aim upwards" ? 90 : 2);
            }
            // The tutorial goes on past these steps, so it must still be running and not yet done.
            game.runUntil(() => game.Screen.Contains("The first one is health pack"), 200);
            Assert.False(TutorialMode.Get.TutorialDone);
            Assert.IsType<TutorialMode>(game.Game.CurrentMode);
        }
    }
}
