/*
 * Offers three difficulty levels through one shared instance created by loadContent. Accepting
 * stores the matching StoryMode difficulty and starts a new game and its intro. Back returns to
 * the main menu. Input comes from StoryMode's controller, which setActive assigns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    /// <summary>
    /// Class for the menu before starting a new story. It contains 
    /// Beginner/Advanced/Insane difficulty option.
    /// </summary>
    public class DifficultyChoiceMenu: ChoiceMenu
    {
        /// <summary>
        /// Stays null until loadContent runs.
        /// </summary>
        static DifficultyChoiceMenu instance;
        public static DifficultyChoiceMenu Get
        {
            get
            {
                return instance;
            }
        }

        public static void loadContent()
        {
            // The constructor sets option text, which measures it with GameUI.MainFont, so the
            // font must already be loaded.
            instance = new DifficultyChoiceMenu();
        }

        public DifficultyChoiceMenu()
        {
            // Starts the layout at baseYPos, so the options sit at 150, 210 and 270.
            currentYPos = baseYPos;
            addOption(
                  "Beginner"
                , "You should start with this difficulty if you have never played this game before.");
            addOption(
                  "Advanced"
                , "Standard difficulty for experienced gamers.");
            addOption(
                  "Insane"
                , "This difficulty is only for hardcore gamers. You have been warned.");
        }

        public override void setActive()
        {
            this.Controller = StoryMode.Get.Controller;
        }

        /// <summary>
        /// The indices follow the order of the addOption calls in the constructor.
        /// </summary>
        public override void optionAccepted()
        {
            if (activeOption == 0)
                StoryMode.Get.Difficulty = StoryMode.DifficultyLevel.Beginner;

            if (activeOption == 1)
                StoryMode.Get.Difficulty = StoryMode.DifficultyLevel.Advanced;

            if (activeOption == 2)
                StoryMode.Get.Difficulty = StoryMode.DifficultyLevel.Insane;

            // The new game is created before the intro is started.
            StoryMode.Get.newGame();
            StoryMode.Get.startIntro();
        }

        public override void back()
        {
            SnakesGame.Get.setCurrentMenu(MainMenu.Get);
        }
    }
}
