/*
 * Runs a last-player-standing match through one shared instance. start builds a player for each
 * setup window that has a controller, respawns everyone and gives each the same number of lives.
 * playerDied takes a life and stops respawning at zero. update watches for one or no players with
 * lives left, locks controls, and after a second lets any player restart or return to the main
 * menu. lifesLeft is filled in Level.Players order but read by player Id, so the two must line up.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Snakes
{
    public class CustomMode : GameMode
    {
        #region singleton

        /// <summary>
        /// Prebuilds "Lives left: n" for every count from 0 to maxLifes, so the array is indexed
        /// directly by a life count.
        /// </summary>
        private CustomMode()
        {
            for (int i = 0; i <= maxLifes; i++)
                lifesLeftStringArray[i] = "Lives left: " + i;
        }

        private static CustomMode instance = new CustomMode();

        public static CustomMode Get
        {
            get { return instance; }
        }

        #endregion

        /// <summary>
        /// -1 while the match runs, -2 when nobody has lives left, otherwise the Id of the winning
        /// player.
        /// </summary>
        int winnerID;
        const int maxLifes = 100;

        int totalPlayers;
        int totalLifes;

        public int TotalPlayers { get { return totalPlayers; } }

        /// <summary>
        /// totalLifes stays 0 until this runs; starting with 0 lives makes update find no players
        /// with lives and end the match at once as a draw.
        /// </summary>
        public void setupForDuel()
        {
            totalPlayers = 2;
            totalLifes = 10;
        }
        
        List<int> lifesLeft = new List<int>();
        public List<int> LifesLeft { get { return lifesLeft; } }
        string[] lifesLeftStringArray = new string[maxLifes + 1];

        float gameFinishedTime;
        int activeLevel;

        public int ActiveLevel
        {
            get { return activeLevel; }
            set { activeLevel = value; }
        }


        public override void update(float time)
        {
            base.update(time);

            bool accept = false;
            bool back = false;

            // find winner
            if (winnerID == -1)
            {
                // winnerTmpID ends as the last player that still has lives, which is meaningful
                // only when exactly one remains.
                int playersWithLives = 0;
                int winnerTmpID = -1;
                foreach (Player p in Level.Get.Players)
                    if (lifesLeft[p.Id] != 0)
                    {
                        playersWithLives++;
                        winnerTmpID = p.Id;
                    }

                // A count of zero means every remaining player lost their last life, which is
                // recorded as a draw (-2).
                if (playersWithLives == 0)
                    winnerID = -2;
                if (playersWithLives == 1)
                {
                    winnerID = winnerTmpID;
                }

                // Locking controllers freezes play once a result is decided.
                if (playersWithLives == 0 || playersWithLives == 1)
                {
                    // lock the players
                    foreach (Player p in Level.Get.Players)
                        p.Controller.Locked = true;
                }
            }
            else
            {
                // Input is read only after the match has been over for more than a second, so a
                // button still held from play does not skip the result screen.
                SnakesGame.Get.GameUI.Enabled = false;

                gameFinishedTime += time;

                if (gameFinishedTime > 1)
                {
                    // check controls
                    foreach (Player p in Level.Get.Players)
                    {
                        if (p.Controller.Accept)
                            accept = true;

                        if (p.Controller.Back)
                            back = true;
                    }
                    
                }
                
            }

            // Accept is checked before back, so if both are pressed in the same frame the match
            // restarts.
            if (accept)
            {
                // start resets winnerID and gameFinishedTime; the return skips the back handling.
                start();
                return;
            }
            
            if (back)
            {
                // Going back shows the main menu and runs the demo mode behind it.
                SnakesGame.Get.setCurrentMenu(MainMenu.Get);

                SnakesGame.Get.CurrentMode = DemoMode.Get;
                SnakesGame.Get.startMode(DemoMode.Get);
            }
        }

        /// <summary>
        /// Makes this mode current, clears the previous game and loads the chosen level before any
        /// players are added.
        /// </summary>
        public override void start()
        {
            Get.enter();
            SnakesGame.Get.clear();
            SnakesGame.Get.setCurrentMenu(null);
            SnakesGame.Get.setActiveLevel(activeLevel);

            MusicManager.Get.playRandomFromCurrentSet();
            SoundManager.Get.GameVolume = 1.0f;

            Level.Get.CreateItemsEnabled = true;

            winnerID = -1;
            gameFinishedTime = 0;

            // A player's Id is taken from PlayersCount before addPlayer is called.
            for (int i = 0; i < PlayersSetupMenu.Get.Windows.Count; i++)
                if (PlayersSetupMenu.Get.Windows[i].ActiveController != null)
                {
                    PlayerSetupWindow setupWindow = PlayersSetupMenu.Get.Windows[i];

                    Player player = new Player();
                    player.Id = SnakesGame.Get.PlayersCount;
                    player.Controller = setupWindow.ActiveController;
                    player.DoRespawn = true;
                    player.setColor(setupWindow.CurrentHue);
                    player.Controller.Locked = true;

                    // Weapons are added in order: primary, then secondary, then melee.
                    foreach (int x in setupWindow.PrimaryWeapons.Concat(setupWindow.SecondaryWeapons.Concat(setupWindow.MeleeWeapons)))
                        player.addWeapon(Weapon.createWeaponById(x));

                    foreach (Player.Perk p in setupWindow.Perks)
                        player.enablePerk(p);


                    // Perks are applied only after all of them are enabled.
                    player.applyPerks();

                    // add player
                    SnakesGame.Get.addPlayer(player);
                }

            // reset pref stats
            lifesLeft.Clear();
            // Respawns everyone and gives each the same life count, appended in Level.Players
            // order.
            foreach (Player p in SnakesGame.Get.Level.Players)
            {
                p.respawn();
                lifesLeft.Add(totalLifes);
            }

            SnakesGame.Get.GameUI.Enabled = true;
            
        }

        /// <summary>
        /// Control help appears only once winnerID is no longer -1, i.e. after the match ends.
        /// </summary>
        public override void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);

            spriteBatch.Begin();

            // draw control help
            if (winnerID != -1)
                Menu.drawControlInfo(spriteBatch, "Play again", "Return to main menu", false);

            spriteBatch.End();
        }

        public override void drawPlayerUI(SpriteBatch spriteBatch, Player player)
        {
            // Darkens a player's view once they are out of lives and have been dead for more than
            // a second.
            if (lifesLeft[player.Id] == 0 && player.TimeAfterDeath > 1)
                RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, Vector2.Zero, RenderTools.CurrentViewportSize, new Color(Color.Black, 0.35f));

            // gameFinishedTime stays 0 until the match ends, so the lives counter shows only
            // during play.
            if(gameFinishedTime == 0)
            {
                // draw pref stats
                const int statsMarginTop = 32;
                int statsX;
                // Even Ids are left-aligned and odd Ids right-aligned by measured text width.
                // Subtracting Viewport.X converts the safe-area edge into the player's own
                // viewport coordinates.
                if (player.Id % 2 == 0)
                {
                    // align left
                    statsX = RenderTools.getSafeArea().Left - SnakesGame.Get.GraphicsDevice.Viewport.X;
                }
                else
                {
                    // align right
                    statsX = RenderTools.getSafeArea().Right - SnakesGame.Get.GraphicsDevice.Viewport.X - (int)(GameUI.MainFont.MeasureString(lifesLeftStringArray[LifesLeft[player.Id]])).X;
                }
                
                spriteBatch.DrawString(GameUI.MainFont, lifesLeftStringArray[LifesLeft[player.Id]],
                       new Vector2(statsX, statsMarginTop + RenderTools.getSafeArea().Top), Color.Brown);
            }

            // Every player out of lives who is not the winner gets the defeat banner; after a
            // draw, that is all players.
            if (lifesLeft[player.Id] == 0 && winnerID != player.Id)
            {
                Menu.drawVictoryInfo(spriteBatch, false, 0.3f);
            }

            // The winner gets the victory banner and their remaining lives at a fixed position.
            if (player.Id == winnerID)
            {
                // draw VICTORY :)
                Menu.drawVictoryInfo(spriteBatch, true, 0.3f);
                spriteBatch.DrawString(GameUI.MainFont, lifesLeftStringArray[LifesLeft[player.Id]],
                        new Vector2(253, 255), Color.Lime);
            }
        }

        /// <summary>
        /// Each death costs one life; at zero the player stays dead, which update then counts
        /// toward the result.
        /// </summary>
        public override void playerDied(Player player)
        {
            base.playerDied(player);
            lifesLeft[player.Id]--;
            if (lifesLeft[player.Id] == 0)
                player.DoRespawn = false;
        }
    }
}
