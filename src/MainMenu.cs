/*
 * Defines the singleton main menu that lists the game modes and sends each accepted option to its
 * mode or submenu. loadContent must run before Get returns a menu. Becoming active switches the
 * game to demo mode, and each update checks the trial state; once the game is no longer a trial,
 * the purchase entry is removed and the options shift down, which changes the indices
 * optionAccepted sees.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Snakes
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    public class MainMenu : ChoiceMenu
    {
        private static MainMenu instance;
        private bool isFullGameUnlocked;

        /// <summary>
        /// Singleton accessor
        /// </summary>
        public static MainMenu Get
        {
            get { return MainMenu.instance; }
        }


        public static void loadContent()
        {
            instance = new MainMenu();
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public MainMenu()
        {
            currentYPos = 90;

            addOption("Story Mode", "Defeat waves of enemies to reveal the story. Includes tutorial.");
            addOption("Duel Mode", "Play standard human vs human splitscreen duel.");
            addOption("Survival Mode", "Stay alive as long as you can.");
            addOption("How to play", "Display game controls and items information.");
            addOption("Options", "Set up music, sound and vibration settings.");
            addOption("Buy full game", "Unlock all 19 weapons,\n5 levels and unlimited play.");
            addOption("Quit", "Return to Dashboard.");
        }

        public override void setActive()
        {
            base.setActive();

            // Only replaces the mode when it is not already a demo mode, so the current demo mode
            // instance is kept.
            if (!(SnakesGame.Get.CurrentMode is DemoMode))
            {
                SnakesGame.Get.CurrentMode = DemoMode.Get;
            }
        }

        /// <summary>
        /// Moves the first six options down 60 units, then removes index 5, the purchase entry, and
        /// its tooltip, so Quit moves from index 6 to 5; activeOption is reset because the old
        /// index may now point at another entry or past the end.
        /// </summary>
        private void unlockFullGame()
        {
            for (int i = 0; i < 6; i++)
            {
                options[i].Position += new Vector2(0, 60);
            }

            options.RemoveAt(5);
            tooltipLines.RemoveAt(5);
            activeOption = 0;

            isFullGameUnlocked = true;
        }

        /// <summary>
        /// An option was accepted
        /// </summary>
        public override void optionAccepted()
        {
            if (activeOption == 0)
            {
                StoryMode.Get.setupMenu();
            }
            if (activeOption == 1)
            {
                CustomMode.Get.setupForDuel();
                LevelSelectionMenu.Get.IsStoryMode = false;
                PlayersSetupMenu.Get.IsSurvivalMode = false;
                SnakesGame.Get.setCurrentMenu(LevelSelectionMenu.Get);
            }
            if (activeOption == 2)
            {
                LevelSelectionMenu.Get.IsStoryMode = false;
                PlayersSetupMenu.Get.IsSurvivalMode = true;
                SnakesGame.Get.setCurrentMenu(LevelSelectionMenu.Get);
            }
            if (activeOption == 3)
            {
                SnakesGame.Get.setCurrentMenu(ControlsMenu.Get);
                ControlsMenu.Get.CameFrom = this;
            }
            if (activeOption == 4)
            {
                SnakesGame.Get.setCurrentMenu(OptionsMenu.Get);
                OptionsMenu.Get.CameFrom = this;
            }
            // Index 5 is the purchase entry only while locked; after unlocking it is Quit, handled
            // by the last-index check below.
            if (activeOption == 5 && !isFullGameUnlocked)
            {
                try
                {
                    // Records this menu as the message menu's origin before the purchase call.
                    MessageMenu.Get.CameFrom = this;
                    SnakesGame.Get.buy(SnakesGame.Get.MainPlayerIndex);
                }
                catch (Exception e)
                {
                    // A failing purchase call is only traced, leaving the player on this menu.
                    System.Diagnostics.Trace.WriteLine(e);
                }
            }

            // Quit is matched by the last index rather than a fixed one, because unlocking removes
            // an entry before it.
            if (activeOption == options.Count - 1)
            {
                SnakesGame.Get.Exit();
            }
        }


        public override void update(float time)
        {
            // Polled every update, so the menu rearranges on the first update after the game stops
            // reporting trial mode, and only once.
            if (!Guide.IsTrialMode && !isFullGameUnlocked)
            {
                unlockFullGame();
            }

            base.update(time);
        }

        public override void back()
        {
            base.back();

            // After the base back handling, backing out of the main menu enters the game.
            SnakesGame.Get.EnterGame();
        }
    }
}
