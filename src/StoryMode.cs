/*
 * Runs the story campaign: one human player at index 0 fights waves of AI enemies on the chosen
 * level. setupMenu picks the controller and opens the new/continue or difficulty menu. start then
 * builds the level, the human and a pool of dead enemy slots, and update spawns the next wave into
 * those slots after all enemies have been dead for over two seconds. Once every wave is cleared or
 * the human dies, endGame freezes all players, records the result and unlocks another level after
 * a win on the highest unlocked one. Difficulty, unlocked levels and perks are read and written by
 * Autosaver.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class StoryMode : GameMode
    {
        public enum DifficultyLevel
        {
            Beginner,
            Advanced,
            Insane
        }

        private DifficultyLevel difficulty;
        private bool hasStarted = false;
        /// <summary>
        /// endGame compares it with activeLevel + 1: with the value 3, only a win on level 2 raises
        /// it.
        /// </summary>
        private int unlockedLevels = 1;
        List<Player.Perk> playerPerks = new List<Player.Perk>();

        public bool HasStarted
        {
            get { return hasStarted; }
            set { hasStarted = value; }
        }

        public List<Player.Perk> PlayerPerks
        {
            get { return playerPerks; }
            set { playerPerks = value; }
        }

        public int UnlockedLevels
        {
            get { return unlockedLevels; }
            set { unlockedLevels = value; }
        }

        /// <summary>
        /// Time since the current wave began; draw fades the wave banner over its first 3 seconds.
        /// </summary>
        float waveDurationTime;

        /// <summary>
        /// 0 before the first wave, 1 to totalWaves while waves run, and totalWaves + 1 once the
        /// last wave is cleared, which ends the game.
        /// </summary>
        int currentWave;
        int totalWaves;

        /// <summary>
        /// Accumulates only while every enemy is dead; nextWave resets it.
        /// </summary>
        float enemiesDeadTime;

        public int ActiveLevel
        {
            get { return activeLevel; }
            set { activeLevel = value; }
        }

        /// <summary>
        /// The human player; start adds it first, and onEnter reads it from index 0.
        /// </summary>
        Player player;
        int activeLevel;

        /// <summary>
        /// Built by setupMenu and given to the human player and the tutorial in start; start and
        /// startIntro both use it, so setupMenu must run first.
        /// </summary>
        Controller controller;
        int totalPlayers;

        List<int> lifesLeft = new List<int>();

        public Controller Controller
        {
            get { return controller; }
        }

        public DifficultyLevel Difficulty
        {
            get { return difficulty; }
            set { difficulty = value; }
        }

        #region Singleton

        private static StoryMode instance = new StoryMode();

        public static StoryMode Get
        {
            get { return instance; }
        }
        #endregion

        static Texture2D victory;
        static Texture2D defeat;

        public static void loadContent()
        {
            victory = SnakesGame.Get.Content.Load<Texture2D>("UI/victory");
            defeat = SnakesGame.Get.Content.Load<Texture2D>("UI/defeat");
        }

        public int TotalPlayers
        {
            get { return totalPlayers; }
        }

        public List<int> LifesLeft
        {
            get { return lifesLeft; }
        }

        public override void update(float time)
        {
            base.update(time);

            // While any menu is open, the timers stop and no wave advances.
            if (SnakesGame.Get.CurrentMenu != null)
            {
                return;
            }
            waveDurationTime += time;

            bool allEnemiesDead = true;

            // Index 0 is the human, so only slots from 1 up count as enemies. The slots start
            // dead, so right after start all of them count as dead, and wave 1 arrives two seconds
            // in.
            for (int i = 1; i < Level.Get.Players.Count; i++)
            {
                if (!Level.Get.Players[i].IsDead)
                {
                    allEnemiesDead = false;
                }
            }
            if (allEnemiesDead)
            {
                enemiesDeadTime += time;
            }

            // After the final wave is cleared, nextWave raises currentWave past totalWaves, and
            // the check below then ends the game in the same update.
            if (enemiesDeadTime > 2f && currentWave <= totalWaves)
            {
                nextWave();
            }

            if (currentWave > totalWaves || player.IsDead)
            {
                endGame();
            }
        }

        public void endGame()
        {
            HasEnded = true;

            foreach (Player p in Level.Get.Players)
            {
                // Every player, bots included, gets a fresh plain Controller in place of its own
                // input source.
                p.Controller = new Controller();
            }
            Win = !player.IsDead;

            // Only a win on the highest unlocked level unlocks another one. With activeLevel 2 and
            // unlockedLevels 3, the count becomes 4 and the level-up menu opens; a win on level 0
            // goes to the ended menu.
            if (Win && unlockedLevels == activeLevel + 1)
            {
                unlockedLevels += 1;
                SnakesGame.Get.setCurrentMenu(StoryLevelUPMenu.Get);
            }
            else
            {
                SnakesGame.Get.setCurrentMenu(StoryGameEndedMenu.Get);
            }
            SnakesGame.Get.GameUI.Enabled = false;
        }

        bool hasEnded = false;

        public bool HasEnded
        {
            get { return hasEnded; }
            set { hasEnded = value; }
        }

        public void setupMenu()
        {
            if (SnakesGame.IsXbox)
            {
                // On Xbox, a new gamepad controller is made for the main controller's player
                // index; elsewhere the controller comes from whichever input accepted, via
                // createControllerFromAcceptSource.
                controller = new GamePadController(((GamePadController)SnakesGame.Get.MainController).PlayerIndex);
            }
            else
            {
                controller = SnakesGame.Get.AnyController.createControllerFromAcceptSource();
            }

            controller.Locked = true; // lock controller for a while

            LevelSelectionMenu.Get.IsStoryMode = true;

            // A story started before asks whether to start over or continue; otherwise the player
            // goes straight to the difficulty choice.
            if (hasStarted)
            {
                SnakesGame.Get.setCurrentMenu(NewGameMenu.Get);
            }
            else
            {
                SnakesGame.Get.setCurrentMenu(DifficultyChoiceMenu.Get);
            }
        }
        /// <summary>
        /// Starts new game and delete all progress.
        /// </summary>
        public void newGame()
        {
            // Difficulty is kept. Level progress, the tutorial flag, the starting four weapons and
            // the perks are reset.
            TutorialMode.Get.TutorialDone = false; 

            activeLevel = 0;
            UnlockedLevels = 1;
            playerWeapons.Clear();

            playerWeapons.Add(Weapon.Crossbow);
            playerWeapons.Add(Weapon.Shuriken);
            playerWeapons.Add(Weapon.ThrowingKnife);
            playerWeapons.Add(Weapon.Sword);

            playerPerks.Clear();
            StoryPlayerSetupMenu.Get.FirstTimeOpen = true;
        }

        public void startIntro()
        {
            controller.Locked = true;
            // An update with zero elapsed time refreshes the locked controller's input state
            // before the intro menu uses it.
            controller.update(0);
            SnakesGame.Get.setCurrentMenu(LevelIntroMenu.Get);
        }


        List<int> playerWeapons = new List<int>();

        public List<int> PlayerWeapons
        {
            get { return playerWeapons; }
            set { playerWeapons = value; }
        }

        /// <summary>
        /// Method creates weapons for player.
        /// </summary>
        /// <param name="player">Player to add weapons.</param>
        private void setupPlayerWeapons(Player player)
        {
            // Weapons are added in the order they appear in playerWeapons.
            foreach (int weaponId in playerWeapons)
            {
                player.addWeapon(Weapon.createWeaponById(weaponId));
            }
        }

        /// <summary>
        /// Reuses the existing slot at index id instead of adding a player: its weapons are
        /// cleared, it respawns with the single given weapon, and a new AI brain targets the human.
        /// skillLevel sets the reaction delay, jump frequency and colour, with a shorter delay and
        /// more jumping for higher tiers.
        /// </summary>
        private void createEnemy(int id, int weaponID, int skillLevel)
        {
            Player enemy = Level.Get.Players[id];

            enemy.Id = id;

            enemy.weapons.Clear();
            enemy.respawn();
            enemy.addWeapon(Weapon.createWeaponById(weaponID));
            AIController bot = new AIController();
            enemy.Controller = bot;

            AIBrain clever = new AIBrain(bot, enemy, player);


            // Insane shifts every enemy one tier up, so a tier-0 enemy gets tier-1 settings.
            if (difficulty == DifficultyLevel.Insane)
            {
                skillLevel += 1;
            }
            if (skillLevel == 0)
            {
                clever.parameters.OpponentPositionDelay = 40;
                clever.parameters.JumpFrequency = 0.007f;
                // These colours match the ones start gives the human for Beginner, Advanced and
                // Insane.
                enemy.setColor(0.312f);

            }
            if (skillLevel == 1)
            {
                clever.parameters.OpponentPositionDelay = 13;
                clever.parameters.JumpFrequency = 0.02f;
                enemy.setColor(0.145f);
            }
            if (skillLevel == 2)
            {

                clever.parameters.OpponentPositionDelay = 4;
                if (weaponID == Weapon.Laser || weaponID == Weapon.SniperRifle)
                {
                    clever.parameters.OpponentPositionDelay = 10;
                }
                clever.parameters.JumpFrequency = 0.1f;
                // The second respawn comes after MaxLifePoints is raised to 2, so the enemy
                // respawns with that maximum in place.
                enemy.MaxLifePoints = 2;
                enemy.setColor(0);
                enemy.respawn();
            }
        }

        /// <summary>
        /// Must run before start creates players, since TotalPlayers sizes the slot pool. Levels 0
        /// to 2 get 14 slots and 4 waves; later levels get 5 slots (the human plus enemies 1 to 4)
        /// and 5 waves.
        /// </summary>
        void setupForCurrentLevel()
        {
            if (activeLevel <= 2)
            {
                totalPlayers = 5 + 9;
                totalWaves = 4;
            }
            else
            {
                totalWaves = 5;
                totalPlayers = 4 + 1;
            }
        }

        private void createEnemies()
        {
            if (currentWave > totalWaves)
            {
                return;
            }

            // Levels 0 to 4 have scripted waves that use slots 1 to 4 at most; slots a wave does
            // not name keep their earlier state.
            if (activeLevel == 0)
            {
                if (currentWave == 1)
                {
                    createEnemy(1, Weapon.Knife, 0);
                }
                if (currentWave == 2)
                {
                    createEnemy(1, Weapon.Knife, 0);
                    createEnemy(2, Weapon.Pistol, 0);
                }
                if (currentWave == 3)
                {
                    createEnemy(1, Weapon.Knife, 0);
                    createEnemy(2, Weapon.Pistol, 0);
                    createEnemy(3, Weapon.Uzi, 0);
                }
                if (currentWave == 4)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.Flamethrower, 1);
                    createEnemy(3, Weapon.Dynamite, 1);
                }
            }

            if (activeLevel == 1)
            {
                if (currentWave == 1)
                {
                    createEnemy(1, Weapon.Pistol, 0);
                    createEnemy(2, Weapon.Uzi, 0);
                }
                if (currentWave == 2)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.Pistol, 0);
                }
                if (currentWave == 3)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.ClusterGrenade, 1);
                    createEnemy(3, Weapon.Flamethrower, 0);
                }
                if (currentWave == 4)
                {
                    createEnemy(1, Weapon.Battlehammer, 1);
                    createEnemy(2, Weapon.ClusterGrenade, 1);
                    createEnemy(3, Weapon.SniperRifle, 1);
                }
            }
            if (activeLevel == 2)
            {
                if (currentWave == 1)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.Shuriken, 0);
                }
                if (currentWave == 2)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.Shuriken, 1);
                    createEnemy(3, Weapon.Crossbow, 1);
                }
                if (currentWave == 3)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.Minigun, 0);
                    createEnemy(3, Weapon.Crossbow, 1);
                }
                if (currentWave == 4)
                {
                    createEnemy(1, Weapon.RocketLauncher, 1);
                    createEnemy(2, Weapon.Katana, 1);
                    createEnemy(3, Weapon.SniperRifle, 1);
                }
            }
            if (activeLevel == 3)
            {
                if (currentWave == 1)
                {
                    createEnemy(1, Weapon.Pistol, 0);
                    createEnemy(2, Weapon.Flamethrower, 0);
                    createEnemy(3, Weapon.Uzi, 0);
                }
                if (currentWave == 2)
                {
                    createEnemy(1, Weapon.ThrowingKnife, 0);
                    createEnemy(2, Weapon.RocketLauncher, 0);
                    createEnemy(3, Weapon.Dynamite, 1);
                }
                if (currentWave == 3)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.Minigun, 0);
                    createEnemy(3, Weapon.Battlehammer, 1);
                }
                if (currentWave == 4)
                {
                    createEnemy(1, Weapon.RocketLauncher, 1);
                    createEnemy(2, Weapon.Battlehammer, 0);
                    createEnemy(3, Weapon.SniperRifle, 0);
                    createEnemy(4, Weapon.Uzi, 0);
                }
                if (currentWave == 5)
                {
                    createEnemy(1, Weapon.Laser, 0);
                    createEnemy(2, Weapon.TeslaCoil, 1);
                    createEnemy(3, Weapon.SniperRifle, 1);
                    createEnemy(4, Weapon.Spear, 1);
                }
            }
            if (activeLevel == 4)
            {
                if (currentWave == 1)
                {
                    createEnemy(1, Weapon.Pistol, 0);
                    createEnemy(2, Weapon.Flamethrower, 0);
                    createEnemy(3, Weapon.Uzi, 0);
                }
                if (currentWave == 2)
                {
                    createEnemy(1, Weapon.ThrowingKnife, 0);
                    createEnemy(2, Weapon.RocketLauncher, 0);
                    createEnemy(3, Weapon.Dynamite, 1);
                }
                if (currentWave == 3)
                {
                    createEnemy(1, Weapon.Shotgun, 0);
                    createEnemy(2, Weapon.Minigun, 0);
                    createEnemy(3, Weapon.Battlehammer, 1);
                    createEnemy(4, Weapon.ClusterGrenade, 1);
                }
                if (currentWave == 4)
                {
                    createEnemy(1, Weapon.RocketLauncher, 0);
                    createEnemy(2, Weapon.Battlehammer, 1);
                    createEnemy(3, Weapon.SniperRifle, 1);
                    createEnemy(4, Weapon.Laser, 0);
                }
                // The final wave of level 4 is a single enemy in slot 1 that carries four weapons.
                // It gets triple max life and is enlarged, then respawned after these changes.
                if (currentWave == 5)
                {
                    createEnemy(1, Weapon.Laser, 1);
                    addEnemyWeapon(1, Weapon.SniperRifle);
                    addEnemyWeapon(1, Weapon.RocketLauncher);
                    addEnemyWeapon(1, Weapon.Flamethrower);
                    Level.Get.Players[1].MaxLifePoints *= 3;
                    Level.Get.Players[1].enlarge();
                    Level.Get.Players[1].respawn();

                }
            }
        }

        private static void addEnemyWeapon(int enemyID, int weaponID)
        {
            Level.Get.Players[enemyID].addWeapon(Weapon.createWeaponById(weaponID));
        }

        /// <summary>
        /// currentWave is raised before createEnemies so that the new wave's enemies are built. The
        /// timers then restart, so the two-second clock and the banner clock count from this wave.
        /// </summary>
        private void nextWave()
        {
            currentWave++;
            createEnemies();
            enemiesDeadTime = 0;
            waveDurationTime = 0;
            // On Beginner, the human's health and ammo are refilled between waves.
            if (difficulty == DifficultyLevel.Beginner)
            {
                player.getHealed(1000f);
                player.ammoCollected();
            }
            // Locks the human's input once the last wave is done, just before endGame runs.
            if (currentWave > totalWaves)
            {
                player.Controller.Locked = true;
            }
        }

        /// <summary>
        /// Method starts the game mode. Should be always called before the game
        /// mode is used.
        /// </summary>
        public override void start()
        {
            // The order matters: the level is cleared and set before players are added, and
            // setupForCurrentLevel runs before the loop below reads TotalPlayers.
            enter();

            SnakesGame.Get.clear();

            SnakesGame.Get.setActiveLevel(ActiveLevel);
            MusicManager.Get.playRandomFromCurrentSet();
            SoundManager.Get.GameVolume = 1.0f;
            
            
            Level.Get.CreateItemsEnabled = true;

            setupForCurrentLevel();

            hasStarted = true;
            hasEnded = false;
            controller.Locked = true;
            SnakesGame game = SnakesGame.Get;

            Player player = new Player();
            this.player = player;

            // The human gets five times the default maximum life, and the respawn that follows
            // starts it with that maximum.
            player.MaxLifePoints *= 5;

            player.HasViewport = true;

            player.respawn();

            if (difficulty == DifficultyLevel.Beginner)
            {
                player.setColor(0.312f);
            }
            else if (difficulty == DifficultyLevel.Advanced)
            {
                player.setColor(0.145f);
            }
            else
            {
                player.setColor(0);
            }

            // Each perk is enabled one by one, then applyPerks is called once, before weapons and
            // input are assigned.
            foreach (Player.Perk perk in playerPerks)
            {
                player.enablePerk(perk);
            }

            player.applyPerks();

            // Starting at 0 means no wave runs until update finds all enemies dead for two
            // seconds.
            currentWave = 0;

            setupPlayerWeapons(player);

            player.Controller = controller;

            controller.Locked = true;

            // Added first, the human takes index 0, which update, onEnter and the enemy slot
            // numbering rely on.
            game.addPlayer(player);

            // Enemy slots 1 to TotalPlayers - 1 start dead, with no viewport and an AI brain aimed
            // at the human; createEnemy revives them wave by wave.
            for (int i = 1; i < TotalPlayers; i++)
            {
                Player p = new Player();
                p.IsDead = true;
                game.addPlayer(p);
                p.HasViewport = false;
                AIController bot = new AIController();
                p.Controller = bot;
                new AIBrain(bot, p, player);
            }

            SnakesGame.Get.setCurrentMenu(null);
            SnakesGame.Get.GameUI.Enabled = true;


            // The tutorial runs only on a fresh campaign, where newGame has cleared TutorialDone
            // and only one level is unlocked.
            if (TutorialMode.Get.TutorialDone == false && UnlockedLevels == 1)
            {
                TutorialMode.Get.Controller = controller;
                TutorialMode.Get.enter();
            }

        }

        string text;

        public override void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);
            spriteBatch.Begin();

            // The banner shows during a wave's first 3 seconds and fades from opaque: at 1.5
            // seconds its alpha is 1 - 1.5 / 3 = 0.5. With 4 waves, wave 4 reads "Final wave!".
            if (currentWave > 0 && waveDurationTime < 3f
                && currentWave <= totalWaves)
            {
                if (currentWave < totalWaves)
                {
                    text = "Wave " + currentWave;
                }
                else
                {
                    text = "Final wave!";
                }

                RenderTools.drawTextLine(spriteBatch, new Vector2(), RenderTools.CurrentViewportSize * new Vector2(1, 0.66f), true, text, new Color(Color.Red, 1 - (waveDurationTime / 3f )), waveDurationTime);
            }


            // Once the game has ended, the victory or defeat info is drawn every frame.
            if (hasEnded && !win)
            {
                Menu.drawVictoryInfo(spriteBatch, false, 0.27f);
            }
            if (hasEnded && win)
            {
                Menu.drawVictoryInfo(spriteBatch, true, 0.27f);
            }
            spriteBatch.End();
        }

        bool win = false;

        public bool Win
        {
            get { return win; }
            set { win = value; }
        }

        public override void playerDied(Player player)
        {
            base.playerDied(player);
        }
        /// <summary>
        /// Reads the human from slot 0 on entry; onLeave clears the reference.
        /// </summary>
        public override void onEnter()
        {
            base.onEnter();
            player = Level.Get.Players[0];
        }

        public override void onLeave()
        {
            base.onLeave();
            player = null;
        }
    }
}
