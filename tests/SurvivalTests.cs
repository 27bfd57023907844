/*
 * Drives survival mode through the shared GameFixture. startSurvival goes from the main menu
 * through level selection and player setup into the first level. The tests then run frames, hit or
 * kill players directly, and check wave timing and size, healing, when the game ends, and the menu
 * that follows. Dispose puts the game back at the main menu with its cursor on the first option.
 * The last two tests check the AI navigation map, one on a small model written to disk and one on
 * the level currently loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Snakes.Tests
{
    [Collection("Game")]
    public class SurvivalTests : IDisposable
    {
        private readonly GameFixture game;

        public SurvivalTests(GameFixture game)
        {
            this.game = game;
            game.toMainMenu();
        }

        /// <summary>Back to the main menu with its cursor on the first option, as the other tests expect.</summary>
        public void Dispose()
        {
            game.toMainMenu();
            // Up to seven Up presses bring the cursor back to the story option, the top one that
            // the story tests start from.
            for (int i = 0; i < 7 && !game.Screen.Contains("Defeat waves of enemies"); i++)
            {
                game.press("Up");
            }
        }

        private List<Player> Players { get { return game.Game.Level.Players; } }

        private List<Player> livingEnemies()
        {
            // The enemies are the living AI-controlled players.
            return Players.Where(p => p.Controller is AIController && !p.IsDead).ToList();
        }

        private static void kill(IEnumerable<Player> players)
        {
            // ToList evaluates the given query once before any hit, so the hits cannot change
            // which players are in it; each takes 1000 damage with no push.
            foreach (Player p in players.ToList())
            {
                p.getHit(1000, Vector2.Zero, p.Position);
            }
        }

        /// <summary>Main menu, "Survival Mode", the first level, then one keyboard player
        /// (scheme 1, RightControl) or two (scheme 0 joins with Tab) get ready.</summary>
        private void startSurvival(bool twoPlayers)
        {
            // Moves down to the survival option, pressing at most seven times.
            for (int i = 0; i < 7 && !game.Screen.Contains("Stay alive as long as"); i++)
            {
                game.press("Down");
            }
            game.press("RightControl");
            Assert.IsType<LevelSelectionMenu>(game.Game.CurrentMenu);
            Assert.Contains("The Forest", game.Screen);
            game.press("RightControl");
            Assert.IsType<PlayersSetupMenu>(game.Game.CurrentMenu);
            game.run(10);
            if (twoPlayers)
            {
                // Scheme 0 presses Tab twice, ten frames apart, before scheme 1 accepts for
                // everyone.
                game.press("Tab");
                game.run(10);
                game.press("Tab");
            }
            game.press("RightControl");
            game.runUntil(() => game.Game.CurrentMode is SurvivalMode && game.Game.CurrentMenu == null, 60);
            // Counts the keyboard-driven players to confirm one or two humans joined.
            Assert.Equal(twoPlayers ? 2 : 1, Players.Count(p => p.Controller is KeyboardController));
        }

        [Fact]
        public void SurvivalPlaysFromTheMainMenuUntilThePlayerDiesThenBackLeadsToTheMainMenu()
        {
            Level.Get.CreateItemsEnabled = false; // as an abandoned tutorial leaves it
            startSurvival(false);
            // Starting survival must turn item creation back on.
            Assert.True(Level.Get.CreateItemsEnabled);
            Player human = Players[0];
            // Wave 1 brings one enemy.
            game.runUntil(() => livingEnemies().Count == 1, 200);
            Assert.Contains("Wave 1", game.Screen);
            Player enemy = livingEnemies()[0];
            Vector2 spawn = enemy.Position;
            float moved = 0;

            // Records the farthest the enemy got from its spawn on each frame while waiting up to
            // 18000 frames for the human to die.
            game.runUntil(() => { moved = Math.Max(moved, Vector2.Distance(spawn, enemy.Position)); return human.IsDead; }, 60 * 300);
            Assert.True(moved > 1, "the enemy never moved");
            Assert.True(SurvivalMode.Get.HasEnded);
            game.run(2);
            Assert.Contains("Play again", game.Screen);
            Assert.Contains("Return to main menu", game.Screen);

            // Sixty frames pass first because keys are ignored for a second after the end.
            game.run(60);
            game.press("RightShift");
            game.runUntil(() => game.Game.CurrentMenu is MainMenu && game.Game.CurrentMode is DemoMode, 600);
            Assert.Contains("Survival Mode", game.Screen);
        }

        [Fact]
        public void EachWaveBringsOneMoreEnemyTwoSecondsAfterTheLastDiesUntilVictory()
        {
            startSurvival(false);
            Player human = Players[0];
            // For each wave n: no enemy after 115 frames, n enemies within the next 10 frames, and
            // the human healed above 0.9 after the 2 damage taken in the wave before.
            for (int wave = 1; wave <= 10; wave++)
            {
                game.run(115);
                Assert.Empty(livingEnemies());
                game.runUntil(() => livingEnemies().Count > 0, 10);
                Assert.Equal(wave, livingEnemies().Count);
                Assert.True(human.HealthBarValue > 0.9f, "the survivor was not healed");
                Assert.Contains(wave < 10 ? "Wave " + wave : "Final wave!", game.Screen);

                human.getHit(2, Vector2.Zero, human.Position);
                kill(livingEnemies());
            }
            // After the tenth wave is cleared, 125 frames end the game with the human alive, a
            // win.
            game.run(125);
            Assert.True(SurvivalMode.Get.HasEnded);
            Assert.False(human.IsDead);
            Assert.Empty(livingEnemies());
            Assert.Contains("Play again", game.Screen);

            // Play again: the first wave waits its two seconds again.
            game.run(60);
            game.press("RightControl");
            Assert.False(SurvivalMode.Get.HasEnded);
            // The same 115 / 10 frame window applies to the first wave after a restart.
            game.run(115);
            Assert.Empty(livingEnemies());
            game.run(10);
            Assert.Single(livingEnemies());
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 1)]
        [InlineData(true, 2)]
        public void TheGameEndsOnlyWhenEveryHumanIsDead(bool twoPlayers, int killed)
        {
            startSurvival(twoPlayers);
            game.runUntil(() => livingEnemies().Count == 1, 200);
            // The game should end only when the number killed equals the number of humans, that
            // is, in the rows (false, 1) and (true, 2).
            bool ends = killed == (twoPlayers ? 2 : 1);
            // An ending run plays two rounds: the first accepts Play again with RightControl, the
            // second leaves with RightShift.
            for (int round = 0; round < (ends ? 2 : 1); round++)
            {
                kill(Players.Take(killed));
                game.run(1);
                Assert.Equal(ends, SurvivalMode.Get.HasEnded);
                if (!ends)
                {
                    // A dead human is revived and healed at the next wave.
                    kill(livingEnemies());
                    // Wave 2 brings two enemies within 125 frames, and by then the dead first
                    // human must be back at full health.
                    game.runUntil(() => livingEnemies().Count == 2, 125);
                    Assert.False(Players[0].IsDead);
                    Assert.Equal(1f, Players[0].HealthBarValue);
                    return;
                }
                // Keys are ignored for a second after the end, in every game.
                game.press("RightShift");
                Assert.IsType<SurvivalMode>(game.Game.CurrentMode);
                Assert.True(SurvivalMode.Get.HasEnded);
                game.run(60);
                game.press(round == 0 ? "RightControl" : "RightShift");
                if (round == 0)
                {
                    Assert.False(SurvivalMode.Get.HasEnded);
                    game.runUntil(() => livingEnemies().Count == 1, 200);
                }
            }
            game.runUntil(() => game.Game.CurrentMenu is MainMenu && game.Game.CurrentMode is DemoMode, 600);
        }

        /// <summary>A navigation marker grouped under a moved bone gives the node its place in the level.</summary>
        [Fact]
        public void ANavigationNodeTakesItsMarkersAbsolutePosition()
        {
            string folder = System.IO.Path.Combine(GameFixture.Home, "grouped-level");
            System.IO.Directory.CreateDirectory(folder);
            // GROUP is placed at (10, 5) and NAVIGATION_00 at (2, 1) under it; the expected node
            // position (12, 6) is their sum. The mesh is one small triangle.
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "grouped.model"),
                "bone ROOT -1\nbone GROUP 0 10 5 0\nbone NAVIGATION_00 1 2 1 0\nbone NAVMARK_00 2\nmesh 3\nv 0 0 0 0 0 1\nv 0.05 0 0 0 0 1\nv 0 0.05 0 0 0 1\ni 0 1 2\n");
            Level level = new Level();
            level.LevelBody = new GameObject();
            // The content manager is rooted at the new folder, so "grouped" loads the model file
            // just written.
            level.LevelBody.setModel(new Microsoft.Xna.Framework.Content.ContentManager(game.Game.Services, folder).Load<Microsoft.Xna.Framework.Graphics.Model>("grouped"));
            AILevelMap map = new AILevelMap();

            map.buildForLevel(level);

            // The map's node sits at the sum of the offsets of its marker's parent bones.
            Assert.Equal(new Vector2(12, 6), map.findClosestNavNode(Vector2.Zero).position);
        }

        /// <summary>The AI walks the shortest route of the level's navigation map.</summary>
        [Theory]
        [InlineData(3, 1.5f, 22.5f, 10.5f, "3,1.5 6.5,5.5 9,5.5 11.5,5.5 14,5.5 15.5,10.5 17.5,10.5 20,10.5 22.5,10.5")]
        [InlineData(20, 1.5f, 6.5f, 5.5f, "20,1.5 16,5.5 14,5.5 11.5,5.5 9,5.5 6.5,5.5")]
        public void ThePathOnTheNavigationMapIsTheShortest(float fromX, float fromY, float toX, float toY, string expected)
        {
            // Uses the navigation map of the level the game currently has loaded.
            AILevelMap map = game.Game.Level.AiLevelMap;
            List<AILevelMap.NavNode> path = map.findPath(map.findClosestNavNode(new Vector2(fromX, fromY)), map.findClosestNavNode(new Vector2(toX, toY)));
            // The path is written as "x,y" pairs joined by spaces, from the node closest to the
            // start to the one closest to the goal.
            Assert.Equal(expected, string.Join(" ", path.Select(n => n.position.X + "," + n.position.Y)));
        }
    }
}
