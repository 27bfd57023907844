/*
 * Builds an unattended match between two AI-controlled players on a randomly chosen level, with
 * game sound muted and the game UI turned off. start does all of the setup. update only makes sure
 * the music begins once GameStartedTime exceeds 1.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    /// <summary>
    /// Demo mode of the game.
    /// </summary>
    public class DemoMode : GameMode
    {
        #region Singleton

        private static DemoMode instance = new DemoMode();

        public static DemoMode Get
        {
            get { return instance; }
        }

        #endregion

        #region Game mode overrides

        /// <summary>
        /// Set once music has been started, so update does not start it again.
        /// </summary>
        private bool musicPlayed = false;

        /// <summary>
        /// Method updates the state of the game mode. This should be called
        /// every frame, so the mode can handle all aspects internally.
        /// </summary>
        /// <param name="time">time passed since last update.</param>
        public override void update(float time)
        {
            base.update(time);
            // Covers a demo started before GameStartedTime passed 1: the music then begins on the
            // first update after it does.
            if (SnakesGame.Get.GameStartedTime > 1 && !musicPlayed)
            {
                musicPlayed = true;
                MusicManager.Get.playRandomFromCurrentSet();
            }
        }

        /// <summary>
        /// Method starts the game mode. Should be always called before the game
        /// mode is used.
        /// </summary>
        public override void start()
        {
            enter();


            if (SnakesGame.Get.GameStartedTime > 1)
            {
                musicPlayed = true;
                MusicManager.Get.playRandomFromCurrentSet();
            }
            SnakesGame.Get.clear();
            Level.Get.clear();

            // With the full game unlocked, any of levels 0 to 4 can be picked; otherwise Next(3) +
            // 2 limits the choice to levels 2 to 4.
            if (SnakesGame.Get.IsFullGameUnlocked)
            {
                SnakesGame.Get.setActiveLevel(SnakesGame.Random.Next(5));
            }
            else
            {
                SnakesGame.Get.setActiveLevel(SnakesGame.Random.Next(3) + 2);
            }

            // GameVolume 0 mutes game sounds for the demo, while the music volume is left alone.
            SoundManager.Get.GameVolume = 0f;

            int numBots = 2;
            for (int i = 0; i < numBots; i++)
            {
                Player player = new Player();
                SnakesGame.Get.addPlayer(player);
                player.Id = i;
            }

            List<Player> players = SnakesGame.Get.Level.Players;

            // Every bot gets the same full weapon set before it respawns.
            foreach (Player player in SnakesGame.Get.Level.Players)
            {
                player.addWeapon(new RocketLauncher());
                player.addWeapon(new Flamethrower());
                player.addWeapon(new Minigun());
                player.addWeapon(new ClusterGrenade());
                player.addWeapon(new Shotgun());
                player.addWeapon(new Dynamite());
                player.addWeapon(new Uzi());
                player.addWeapon(new Pistol());
                player.addWeapon(new Katana());
                player.addWeapon(new TeslaCoil());
                player.addWeapon(new Shuriken());
                player.addWeapon(new Battlehammer());
                player.addWeapon(new Crossbow());
                player.addWeapon(new Knife());
                player.addWeapon(new SniperRifle());
                player.addWeapon(new Sword());
                player.addWeapon(new Laser());
                player.addWeapon(new ThrowingKnife());
                player.addWeapon(new Spear());

                player.respawn();
                player.DoRespawn = true;
            }

            // Bot 0's brain gets no opponent, jumps more often and uses a position delay of 1; bot
            // 1 keeps the default parameters and targets bot 0.
            Level.Get.Players[0].Controller = new AIController();
            AIBrain b1 = new AIBrain((AIController)players[0].Controller, players[0], null);
            b1.parameters.JumpFrequency = 0.12f;
            b1.parameters.OpponentPositionDelay = 1;

            Level.Get.Players[1].Controller = new AIController();
            new AIBrain((AIController)players[1].Controller, players[1], players[0]);

            Level.Get.Players[1].HasViewport = false;
            SnakesGame.Get.GameUI.Enabled = false;
        }

        #endregion
    }
}
