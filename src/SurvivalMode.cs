/*
 * A wave-based survival mode, kept as one instance, in which one or two human players fight
 * growing numbers of AI enemies. start builds the humans from the setup menu and fills the level
 * with dead AI players; update starts each wave once every AI player has been dead for 2 seconds,
 * revives enemies through nextWave and createEnemy, and decides when the game has ended. After the
 * end, Accept from any player restarts the mode and Back returns to the main menu in demo mode.
 * draw shows the wave banner and the end-of-game controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Snakes
{
    public class SurvivalMode : GameMode
    {
        public bool Win { get { return win; } set { win = value; } }
        static SurvivalMode instance = new SurvivalMode();
        int totalPlayers;
        bool win;
        static Texture2D victory;
        static Texture2D defeat;

        public static SurvivalMode Get { get { return instance; } }

        public static void loadContent()
        {
            victory = SnakesGame.Get.Content.Load<Texture2D>("UI/victory");
            defeat = SnakesGame.Get.Content.Load<Texture2D>("UI/defeat");
        }
       

        int humanPlayers = 0;
        float gameFinishedTime = 0;
        public int TotalPlayers { get { return totalPlayers; } }
        public override void update(float time)
        {
            base.update(time);
            // Nothing advances while a menu is open.
            if (SnakesGame.Get.CurrentMenu != null) return;

            waveDurationTime += time;
            bool allEnemiesDead = true;
            // Only living players with an AI controller count as enemies, so a second human at
            // index 1 never holds back a wave.
            for (int x = 1; x<Level.Get.Players.Count; x++) if(!Level.Get.Players[x].IsDead && Level.Get.Players[x].Controller is AIController) allEnemiesDead = false;
            if (allEnemiesDead)
            {
                enemiesDeadTime += time;
            }
            // At the start every AI player is dead and currentWave is 0, so wave 1 begins after 2
            // seconds; once wave 10 is cleared, currentWave becomes 11 and no further wave starts.
            if (enemiesDeadTime > 2 && currentWave <= totalWaves)
            {
                // A new wave needs at least one living human.
                if (!player.IsDead || (player2 != null && !player2.IsDead))
                {
                    nextWave();
                }
            }


            bool continuePressed = false;
            bool backPressed = false;
            // Ends when the step past the last wave has no living enemies, or when every human is
            // dead.
            hasEnded = (allEnemiesDead && currentWave > totalWaves) || (player.IsDead && (player2 == null || player2.IsDead));
            if (hasEnded)
            {
                gameFinishedTime += time;
                // Accept and Back are read only after the game has been over for more than 1
                // second.
                if (gameFinishedTime > 1)
                {
                    foreach (Player controledPlayer in Level.Get.Players)
                    {
                        if (controledPlayer.Controller.Accept) continuePressed = true;
                        if (controledPlayer.Controller.Back) backPressed = true;
                    }
                }
            }
            if (continuePressed)
            {
                start();
            }
            else
            {
                if (backPressed)
                {
                    SnakesGame.Get.setCurrentMenu(MainMenu.Get);
                    SnakesGame.Get.CurrentMode = DemoMode.Get;
                    SnakesGame.Get.startMode(DemoMode.Get);
                }
            }
        }


        public bool HasEnded
        {
            get { return hasEnded; }
            set { hasEnded = value; }
        }

        public void setupMenu() {
        }

        public void newGame() {
        }

        void createEnemy(int id, int weaponID)
        {
            Player enemy = Level.Get.Players[id];
            enemy.Id = id;
            // The slot's weapons are replaced by the one weapon with the given id.
            enemy.weapons.Clear();
            enemy.respawn();
            enemy.addWeapon(Weapon.createWeaponById(weaponID));
            AIController c = new AIController();
            enemy.Controller = c;
            AIBrain brain = new AIBrain(c, enemy, null);
            brain.parameters.OpponentPositionDelay = 4;
            // The laser and the sniper rifle get a larger opponent position delay than others.
            if (weaponID == Weapon.Laser || weaponID == Weapon.SniperRifle)
            {
                brain.parameters.OpponentPositionDelay = 10;
            }
            brain.parameters.JumpFrequency = 0.1f;
            // Every enemy gets 2 life points, whatever its weapon.
            enemy.MaxLifePoints = 2;
            enemy.setColor(0);

            enemy.respawn();
        }

        int totalWaves;

        void setupForCurrentLevel()
        {
            // Fixes 11 player slots and 10 waves; start adds TotalPlayers - 1 = 10 AI players,
            // enough for the 10 enemies of the last wave.
            totalPlayers = 11;
            totalWaves = 10;
        }

        void createEnemies()
        {
            if (currentWave > totalWaves) return;
            List<Weapon.WeaponDescription> weaponDescriptions = Weapon.getWeaponsByType(Weapon.Type.Primary, false);
            // Wave n revives n enemies in the AI slots right after the humans: with two humans,
            // wave 3 uses slots 2, 3 and 4, each with a random primary weapon.
            for (int x = 0; x < currentWave; x++)
            {
                createEnemy(humanPlayers + x, weaponDescriptions[SnakesGame.Random.Next(weaponDescriptions.Count)].id);
            }
        }

        void nextWave()
        {
            currentWave++;
            createEnemies();

            enemiesDeadTime = 0;
            waveDurationTime = 0;
            // Both humans are healed by 1000 and given ammo at each wave, and dead ones respawn.
            player.getHealed(1000);
            player.ammoCollected();
            if (player2 != null)
            {
                player2.getHealed(1000);
                player2.ammoCollected();
            }
            if (player.IsDead)
            {
                player.respawn();
            }
            if (player2 != null && player2.IsDead)
            {
                player2.respawn();
            }
            // Past the last wave no enemies are created and the first player's controller is
            // locked.
            if (currentWave > totalWaves)
            {
                player.Controller.Locked = true;
            }
        }

        public int ActiveLevel { get { return activeLevel; } set { activeLevel = value; } }

        Player player = null;
        Player player2 = null;

        int activeLevel = 0;
        int currentWave = 0;

        public override void start()
        {
            Get.enter();
            ActiveLevel = CustomMode.Get.ActiveLevel;
            SnakesGame.Get.clear();
            SnakesGame.Get.setActiveLevel(ActiveLevel);
            MusicManager.Get.playRandomFromCurrentSet();
            SoundManager.Get.GameVolume = 1f;
            Level.Get.CreateItemsEnabled = true;
            setupForCurrentLevel();
            player = null;
            player2 = null;
            
            hasEnded = false;
            gameFinishedTime = 0;
            enemiesDeadTime = 0;
            SnakesGame game = SnakesGame.Get;

            currentWave = 0;

            for (int x = 0; x < PlayersSetupMenu.Get.Windows.Count; x++)
            {
                if (PlayersSetupMenu.Get.Windows[x].ActiveController != null)
                {

                    PlayerSetupWindow window = PlayersSetupMenu.Get.Windows[x];
                    Player human = new Player();
                    // The id is the number of players already in the game.
                    human.Id = SnakesGame.Get.PlayersCount;
                    human.Controller = window.ActiveController;
                    human.DoRespawn = true;
                    human.setColor(window.CurrentHue);
                    human.Controller.Locked = true;
                    // Weapons are added primary first, then secondary, then melee.
                    foreach (int weaponId in window.PrimaryWeapons.Concat(window.SecondaryWeapons.Concat(window.MeleeWeapons)))
                    {
                        human.addWeapon(Weapon.createWeaponById(weaponId));
                    }
                    foreach (Player.Perk perk in window.Perks)
                    {
                        human.enablePerk(perk);
                    }

                    human.applyPerks();
                    game.addPlayer(human);
                    // Life is raised fivefold after perks are applied and before the respawn.
                    human.MaxLifePoints *= 5;
                    human.respawn();
                    human.HasViewport = true;
                    human.DoRespawn = false;
                }
            }

            // Counted before any AI player is added, so the AI slots start at index humanPlayers,
            // which createEnemies relies on; at least one active controller is needed, since
            // Players[0] becomes the first human.
            humanPlayers = Level.Get.Players.Count;
            player = Level.Get.Players[0];
            if (humanPlayers > 1)
            {
                player2 = Level.Get.Players[1];
            }

            
            for (int x = 1; x < TotalPlayers; x++)
            {
                Player p = new Player();
                // AI players start dead and without a viewport; createEnemy brings them to life
                // wave by wave.
                p.IsDead = true;
                game.addPlayer(p);
                p.HasViewport = false;                
                AIController controller = new AIController();
                p.Controller = controller;
                new AIBrain(controller, p, player);

            }
            SnakesGame.Get.setCurrentMenu(null);
            SnakesGame.Get.GameUI.Enabled = true;
        }

        float waveDurationTime = 0;

        float enemiesDeadTime = 0;

        

        bool hasEnded = false;

        String text;

        public override void draw(SpriteBatch spriteBatch)
        {

 	        base.draw(spriteBatch);
            spriteBatch.Begin();

            // The banner shows for the first 3 seconds of waves 1 to 10, fading and growing with
            // time: at 1.5 s it has half opacity and font size 1.5, centred in the upper two
            // thirds of the viewport.
            if (currentWave > 0 && waveDurationTime < 3 && currentWave <= totalWaves)
            {
                if (currentWave < totalWaves)
                text = "Wave " + currentWave;
                else text = "Final wave!";
                RenderTools.drawTextLine(spriteBatch, new Vector2(0,0), RenderTools.CurrentViewportSize*new Vector2(1,0.66f), true, 
                   text, new Color(Color.Red,(1-waveDurationTime/3)), waveDurationTime);
            }            
            if (hasEnded)
            {
                Menu.drawControlInfo(spriteBatch, "Play again", "Return to main menu", false);
                // The game UI stays hidden while the end screen is drawn.
                SnakesGame.Get.GameUI.Enabled = false;
            }

            spriteBatch.End();
        }
        public override void playerDied(Player player)
        {
            base.playerDied(player);
        }


        public override void onLeave()
        {
 	        base.onLeave();
            // The human references are cleared on leaving; start sets them again.
            player = null;
            player2 = null;
        }

        
    }
}
