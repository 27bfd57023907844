/*
 * Checks the state the fixture's start reaches: the main menu with all seven options over a demo
 * fight, tooltips that follow Down, and Quit ending the game loop. Each constructor returns to the
 * main menu first, so every test begins there.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Snakes.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
            game.toMainMenu();
        }

        [Fact]
        public void StartShowsTheMainMenuWithTheDemoFightBehindIt()
        {
            Assert.IsType<DemoMode>(game.Game.CurrentMode);
            Assert.True(game.Game.Level.Players.Count >= 2);
            foreach (string option in new[] { "Story Mode", "Duel Mode", "Survival Mode", "How to play", "Options", "Buy full game", "Quit" })
            {
                Assert.Contains(option, game.Screen);
            }

            Vector2[] before = game.Game.Level.Players.Select(p => p.Position).ToArray();
            game.run(180);
            Vector2[] after = game.Game.Level.Players.Select(p => p.Position).ToArray();
            // At least one player must move more than 0.5 in 180 frames, showing the demo fight is
            // running rather than frozen.
            Assert.Contains(Enumerable.Range(0, before.Length), i => Vector2.Distance(before[i], after[i]) > 0.5f);
        }

        [Fact]
        public void DownMovesTheTooltipToTheNextOption()
        {
            for (int i = 0; i < 7 && !game.Screen.Contains("Defeat waves of enemies"); i++)
            {
                game.press("Down");
            }
            Assert.Contains("Defeat waves of enemies", game.Screen);

            game.press("Down");

            // The line breaks are part of the tooltip's text as it is drawn.
            Assert.Contains("human vs\nhuman splitscreen\nduel.", game.Screen);
            Assert.DoesNotContain("Defeat waves of enemies", game.Screen);
        }

        [Fact]
        public void QuitEndsTheRun()
        {
            for (int i = 0; i < 7 && !game.Screen.Contains("Return to Dashboard."); i++)
            {
                game.press("Down");
            }
            game.keys("RightControl", "");
            bool timedOut = false;
            // Run blocks until Quit exits it; the timer exits the game after 20 seconds and
            // records the timeout, so a Quit that does nothing fails the test instead of hanging
            // it.
            using (new System.Threading.Timer(_ => { timedOut = true; game.Game.Exit(); }, null, 20000, System.Threading.Timeout.Infinite))
            {
                game.Game.Run();
            }
            Assert.False(timedOut);
        }
    }
}
