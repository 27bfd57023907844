/*
 * Tests of the game's duel mode, run on a fixture shared by the "Game" collection. They reach the
 * duel in one of two ways. Some walk the menus with simulated key presses through toLevelChoice.
 * Others set the menus' state directly and start the mode through startDuel. Each test then
 * advances frames with run, hold or runUntil and checks game objects and the text in game.Screen.
 * Tests that switch off trial mode or add a Trace listener undo it in a finally block, so the
 * shared game is left as the next test expects.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Snakes.Tests
{
    [Collection("Game")]
    public class DuelTests
    {
        private readonly GameFixture game;

        /// <summary>
        /// xUnit builds a new instance for every test, so this call puts each test back on the main
        /// menu whatever the previous one left behind.
        /// </summary>
        public DuelTests(GameFixture game)
        {
            this.game = game;
            game.toMainMenu();
        }

        private Player player(int id) { return game.Game.Level.Players[id]; }

        /// <summary>
        /// Passes one copy of the key string for each of the frames it then runs, so the keys stay
        /// held for the whole stretch.
        /// </summary>
        private void hold(int frames, string keys)
        {
            game.keys(Enumerable.Repeat(keys, frames).ToArray());
            game.run(frames);
        }

        /// <summary>Sets up the duel as the main menu and the two setup windows do (scheme i for player i), and starts it.</summary>
        private void startDuel(int level)
        {
            // The wait below only returns once loading is over, the duel mode is current and both
            // players exist; the extra 30 frames then let the level settle before a test moves
            // anyone.
            CustomMode.Get.setupForDuel();
            CustomMode.Get.ActiveLevel = level;
            PlayersSetupMenu.Get.IsSurvivalMode = false;
            PlayersSetupMenu.Get.setNumWindows(2);
            for (int i = 0; i < 2; i++)
            {
                PlayersSetupMenu.Get.Windows[i].ActiveController = new KeyboardController(i);
                PlayersSetupMenu.Get.Windows[i].Perks = new[] { Player.Perk.QuickRope, Player.Perk.StrongRope };
            }
            game.Game.startMode(CustomMode.Get);
            game.runUntil(() => !game.Game.IsLoading && game.Game.CurrentMode is CustomMode && game.Game.Level.Players.Count == 2, 3000);
            game.run(30);
        }

        /// <summary>From the main menu, Duel Mode is chosen by keys.</summary>
        private void toLevelChoice()
        {
            // Down is pressed until the duel entry is on screen, capped at 7 presses so a menu
            // that never shows it cannot loop forever.
            for (int i = 0; i < 7 && !game.Screen.Contains("human splitscreen"); i++)
            {
                game.press("Down");
            }
            game.press("RightControl");
            game.run(2);
        }

        /// <summary>Every life player 1 has left is lost, each after its respawn.</summary>
        private void killPlayerOne()
        {
            // Each pass waits for the respawn, because a hit on a dead player costs no life (as
            // HitsTakeLifeAndADeathTakesALifeUntilRespawn checks). The damage of 2 is more than
            // the full bar of 1, so one hit always kills.
            while (CustomMode.Get.LifesLeft[1] > 0)
            {
                game.runUntil(() => !player(1).IsDead, 120);
                player(1).getHit(2, Vector2.Zero, player(1).Position);
            }
            // Gives the result screen time to appear before callers look for it.
            game.run(90);
        }

        [Fact]
        public void DuelGoesFromTheMainMenuThroughSetupAndFightToTheResultAndBack()
        {
            toLevelChoice();
            Assert.Contains("The Forest", game.Screen);
            game.press("RightControl");
            game.press("Tab");
            Assert.Contains("Primary weapons:", game.Screen);
            game.run(10);
            // The empty entries leave a frame with no key held between the two keys.
            game.keys("RightControl", "", "Tab", "");
            game.runUntil(() => !game.Game.IsLoading && game.Game.CurrentMode is CustomMode && game.Game.Level.Players.Count == 2, 600);
            game.run(10);
            // One "Lives left: 10" line per player, so exactly two lines.
            Assert.Equal(2, game.Screen.Split('\n').Count(l => l == "Lives left: 10"));

            // Both players hold their fire keys for 120 frames; each ammo bar must drop below 1,
            // which shows both fired.
            hold(120, "RightControl Tab A Right");
            Assert.True(player(0).AmmoBarValue < 1 && player(1).AmmoBarValue < 1);
            killPlayerOne();
            Assert.Equal(0, CustomMode.Get.LifesLeft[1]);
            Assert.True(CustomMode.Get.LifesLeft[0] > 0);
            Assert.True(player(1).IsDead);
            foreach (string text in new[] { "[UI/victory]", "[UI/defeat]", "Play again", "Return to main menu" })
            {
                Assert.Contains(text, game.Screen);
            }

            // RightControl picks "Play again", which must restore both players to 10 lives and
            // close the result screen.
            game.press("RightControl");
            game.run(10);
            Assert.Equal(new[] { 10, 10 }, CustomMode.Get.LifesLeft);
            Assert.DoesNotContain("Play again", game.Screen);

            killPlayerOne();
            // RightShift picks the second choice, the return to the main menu, where DemoMode is
            // the running mode.
            game.press("RightShift");
            game.runUntil(() => !game.Game.IsLoading && game.Game.CurrentMenu is MainMenu, 600);
            Assert.IsType<DemoMode>(game.Game.CurrentMode);
        }

        [Theory]
        [InlineData(0, true, true)]
        [InlineData(1, true, true)]
        [InlineData(2, true, false)]
        [InlineData(4, true, false)]
        [InlineData(4, false, true)]
        public void OnlyTheFirstTwoLevelsCanBeChosenInTheTrial(int level, bool trial, bool opensSetup)
        {
            toLevelChoice();
            // Trial mode allows only levels 0 and 1. For level 2 or 4 the screen offers "Buy full
            // game" and the setup menu stays closed; with trial off, level 4 opens setup.
            Guide.SimulateTrialMode = trial;
            try
            {
                for (int i = 0; i < level; i++)
                {
                    game.press("Right");
                }
                Assert.Equal(!opensSetup, game.Screen.Contains("Buy full game"));
                game.press("RightControl");
                Assert.Equal(opensSetup, game.Game.CurrentMenu is PlayersSetupMenu);
            }
            finally
            {
                // Trial mode is switched back on, the state every test here leaves behind for the
                // shared fixture.
                Guide.SimulateTrialMode = true;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AWeaponLockedByTheTrialKeepsTheSetupWindowFromReady(bool trial)
        {
            toLevelChoice();
            game.press("RightControl");
            Guide.SimulateTrialMode = trial;
            try
            {
                PlayerSetupWindow window = PlayersSetupMenu.Get.Windows[0];
                // The first three primary slots get weapons that trial mode locks; the locked
                // choice must show the "Buy full game" text in the window and refuse the ready
                // press.
                new[] { Weapon.Laser, Weapon.Shotgun, Weapon.Dynamite }.CopyTo(window.PrimaryWeapons, 0);
                game.run(10);
                Assert.Equal(trial, game.Screen.Contains("Buy\nfull\ngame"));
                game.press("RightControl");
                Assert.Equal(!trial, window.IsReady);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void HitsTakeLifeAndADeathTakesALifeUntilRespawn()
        {
            startDuel(1);
            Player one = player(1);
            // A hit of 0.3 on a full bar of 1 leaves 0.7, compared to 3 decimals because of float
            // rounding.
            one.getHit(0.3f, Vector2.Zero, one.Position);
            Assert.Equal(0.7f, one.HealthBarValue, 3);
            Assert.False(one.IsDead);

            // The remaining 0.7 empties the bar, so player 1 dies and its lives go from 10 to 9. A
            // second hit while dead must not take another life.
            one.getHit(0.7f, new Vector2(3, 0), one.Position);
            Assert.True(one.IsDead);
            Assert.Equal(new[] { 10, 9 }, CustomMode.Get.LifesLeft);
            one.getHit(1, Vector2.Zero, one.Position);
            Assert.Equal(9, CustomMode.Get.LifesLeft[1]);

            // After 70 frames player 1 has respawned with a full bar, and the screen shows the
            // lowered count.
            game.run(70);
            Assert.False(one.IsDead);
            Assert.Equal(1f, one.HealthBarValue);
            Assert.Contains("Lives left: 9", game.Screen);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheDuelEndsWhenLivesRunOut(bool bothAtOnce)
        {
            startDuel(0);
            // Trace with 10 lives: the loop kills until the player or players in play have 1 life
            // left, which takes 9 deaths each. The loop skips any player already down to 1.
            while (CustomMode.Get.LifesLeft[1] > 1 || (bothAtOnce && CustomMode.Get.LifesLeft[0] > 1))
            {
                game.runUntil(() => !player(0).IsDead && !player(1).IsDead, 120);
                for (int id = bothAtOnce ? 0 : 1; id < 2; id++)
                {
                    if (CustomMode.Get.LifesLeft[id] > 1)
                    {
                        player(id).getHit(2, Vector2.Zero, player(id).Position);
                    }
                }
            }
            game.runUntil(() => !player(0).IsDead && !player(1).IsDead, 120);
            // The last hits land in the same frame; with bothAtOnce both players die, so there are
            // two defeat lines and no victory line.
            for (int id = bothAtOnce ? 0 : 1; id < 2; id++)
            {
                player(id).getHit(2, Vector2.Zero, player(id).Position);
            }
            game.run(120);

            Assert.True(player(1).IsDead);
            Assert.Equal(bothAtOnce, player(0).IsDead);
            Assert.Equal(!bothAtOnce, game.Screen.Contains("[UI/victory]"));
            Assert.Equal(bothAtOnce ? 2 : 1, game.Screen.Split('\n').Count(l => l == "[UI/defeat]"));
            Assert.Contains("Play again", game.Screen);
        }

        [Theory]
        [InlineData("health")]
        [InlineData("ammo")]
        [InlineData("shield")]
        [InlineData("damage")]
        public void EachItemFallsToTheFloorAndIsPickedUp(string kind)
        {
            startDuel(0);
            // Random item drops are switched off, so the only item in play is the one this test
            // adds.
            game.Game.Level.CreateItemsEnabled = false;
            Player one = player(0);
            one.Position = new Vector2(20, 1.6f);
            player(1).Position = new Vector2(35, 1.6f);
            // Player 0 is set to half health and given only a Shotgun; one frame of fire spends
            // one volley, which halves the ammo bar, so both bars start at 0.5.
            one.getHit(0.5f, Vector2.Zero, one.Position);
            one.weapons.Clear();
            one.addWeapon(new Shotgun());
            hold(1, "Tab");
            Assert.Equal(0.5f, one.AmmoBarValue);
            Item item = kind == "health" ? new HealthItem() : kind == "ammo" ? new AmmoItem() : kind == "shield" ? (Item)new ShieldItem() : new ExtraDamageItem();
            game.Game.Level.addGameObject(item);
            // The item is dropped from above player 0 at the same X. It must fall, be picked up
            // (MarkedForRemove) and end near floor height, between 1 and 3.
            item.Position = new Vector2(20, 8);
            game.runUntil(() => item.MarkedForRemove, 300);
            game.run(1);
            Assert.InRange(item.Position.Y, 1, 3);

            // Expected pick-up effects: health adds 0.3 (0.5 to 0.8), ammo refills to 1, damage
            // raises amplification to 1.5, and shield leaves health at 0.5.
            Assert.Equal(kind == "health" ? 0.8f : 0.5f, one.HealthBarValue, 3);
            Assert.Equal(kind == "ammo" ? 1f : 0.5f, one.AmmoBarValue);
            Assert.Equal(kind == "damage" ? 1.5f : 1f, one.DamageAmplification);
            one.getHit(0.2f, Vector2.Zero, one.Position);
            // The 0.2 hit then tells the kinds apart. The shield absorbs it (stays 0.5), health
            // drops 0.8 to 0.6, and the others drop 0.5 to 0.3.
            Assert.Equal(kind == "shield" ? 0.5f : kind == "health" ? 0.6f : 0.3f, one.HealthBarValue, 3);
        }

        [Theory]
        [InlineData(4, 10, 1.5f)]
        [InlineData(11, 8, 5.5f)]
        [InlineData(20, 15, 10.5f)]
        public void PlayersLandOnTheFloorAndPlatformsAndStopAtWalls(float x, float fromY, float restY)
        {
            // Each case drops player 0 from fromY at x and expects it to rest at restY. At x 4 it
            // lands on the floor at 1.5, at x 11 on the platform at 5.5, and at x 20 on the one at
            // 10.5.
            startDuel(0);
            Player one = player(0);
            one.Position = new Vector2(x, fromY);
            player(1).Position = new Vector2(35, 1.6f);
            game.run(180);
            Assert.Equal(restY, one.Position.Y, 1);

            // Holding A for 420 frames walks player 0 left until the wall stops it between X 1.3
            // and 1.6, back on the floor at height 1.5.
            hold(420, "A");
            Assert.InRange(one.Position.X, 1.3f, 1.6f);
            Assert.Equal(1.5f, one.Position.Y, 1);
        }

        [Fact]
        public void AReadySetupWindowKeepsItsLoadoutUntilBackCancelsReady()
        {
            toLevelChoice();
            game.press("RightControl");
            PlayerSetupWindow window = PlayersSetupMenu.Get.Windows[0];
            game.run(10);
            game.press("RightControl");
            Assert.True(window.IsReady);
            // The hue and the weapon list are copied now so they can be compared after the presses
            // that follow.
            float hue = window.CurrentHue;
            int[] loadout = window.PrimaryWeapons.ToArray();

            // While the window is ready, Right and Down must change neither its hue nor its
            // loadout.
            hold(10, "Right");
            game.press("Down");
            game.press("Right");
            Assert.True(window.IsReady);
            Assert.Equal(hue, window.CurrentHue);
            Assert.Equal(loadout, window.PrimaryWeapons);

            // RightShift cancels ready, after which the same Down and Right presses change the
            // loadout again.
            game.press("RightShift");
            Assert.False(window.IsReady);
            game.press("Down");
            game.press("Right");
            Assert.NotEqual(loadout, window.PrimaryWeapons);
        }

        [Fact]
        public void TheShotgunKeepsFiringWhileEveryPooledPelletIsInFlight()
        {
            startDuel(0);
            Player shooter = player(0);
            shooter.weapons.Clear();
            shooter.addWeapon(new Shotgun());
            // falling at the left, firing across the arena: the first volley is still in flight at the third
            shooter.Position = new Vector2(2, 15);
            shooter.FacingDirection = Player.MoveDirection.Right;
            player(1).Position = new Vector2(38, 1.6f);
            game.run(10);

            hold(35, "Tab");
            shooter.ammoCollected(); // an ammo box taken after two volleys
            hold(35, "Tab");
            // One Shotgun volley costs half the bar, as the item test shows. After the box refills
            // the bar to 1, ending at 0.5 means exactly one more volley was fired while the
            // earlier pellets were still flying.
            Assert.Equal(0.5f, shooter.AmmoBarValue, 3);
        }

        /// <summary>Player 0 fires or swings at player 1 standing in front of it (trial locks lifted).</summary>
        [Theory]
        [InlineData(Weapon.ClusterGrenade)]
        [InlineData(Weapon.Dynamite)]
        [InlineData(Weapon.Flamethrower)]
        [InlineData(Weapon.Laser)]
        [InlineData(Weapon.Minigun)]
        [InlineData(Weapon.RocketLauncher)]
        [InlineData(Weapon.Shotgun)]
        [InlineData(Weapon.SniperRifle)]
        [InlineData(Weapon.TeslaCoil)]
        [InlineData(Weapon.Crossbow)]
        [InlineData(Weapon.Pistol)]
        [InlineData(Weapon.Shuriken)]
        [InlineData(Weapon.ThrowingKnife)]
        [InlineData(Weapon.Uzi)]
        [InlineData(Weapon.Battlehammer)]
        [InlineData(Weapon.Katana)]
        [InlineData(Weapon.Knife)]
        [InlineData(Weapon.Spear)]
        [InlineData(Weapon.Sword)]
        public void EachWeaponHitsTheOtherPlayer(int id)
        {
            startDuel(0);
            // Trial mode is switched off so that weapons locked in the trial can be equipped too.
            Guide.SimulateTrialMode = false;
            FailureListener failures = new FailureListener();
            System.Diagnostics.Trace.Listeners.Add(failures);
            try
            {
                Player shooter = player(0), victim = player(1);
                shooter.weapons.Clear();
                shooter.addWeapon(Weapon.createWeaponById(id));
                // Melee weapons need the victim 1 unit away and all others 2.5. The victim is
                // placed on whichever side player 0 faces.
                float distance = Weapon.getDescriptionById(id).type == Weapon.Type.Melee ? 1 : 2.5f;
                shooter.Position = new Vector2(20, 1.6f);
                victim.Position = new Vector2(shooter.FacingDirection == Player.MoveDirection.Left ? 20 - distance : 20 + distance, 1.6f);
                game.run(20);
                // Fires one frame at a time and stops at the first damage, or after 240 frames.
                for (int i = 0; i < 240 && victim.HealthBarValue == 1; i++)
                {
                    hold(1, "Tab");
                }
                Assert.True(victim.HealthBarValue < 1, Weapon.getDescriptionById(id).name + " did not hurt");
                // The 300 extra frames let projectiles and effects play out, so any failed Trace
                // assertion they raise reaches the listener before the check.
                game.run(300);
                Assert.Equal("", failures.Failed);
            }
            finally
            {
                // The listener is removed and trial mode switched back on even when an assertion
                // fails, since the fixture's game is shared.
                System.Diagnostics.Trace.Listeners.Remove(failures);
                Guide.SimulateTrialMode = true;
            }
        }

        /// <summary>Collects the game's failed Trace assertions, which the fixture otherwise silences.</summary>
        private class FailureListener : System.Diagnostics.TraceListener
        {
            public string Failed = "";
            public override void Fail(string message, string detail) { Failed += message + " " + detail + "\n"; }
            /// <summary>
            /// Ordinary trace output is dropped; only Fail messages are collected. Write and
            /// WriteLine must still be overridden because TraceListener declares them abstract.
            /// </summary>
            public override void Write(string message) { }
            public override void WriteLine(string message) { }
        }
    }
}
