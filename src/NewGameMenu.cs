/*
 * Offers the story-mode choice between starting over and continuing. Accepting leads to the
 * difficulty choice or to level selection, and back returns to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class NewGameMenu : ChoiceMenu
    {
        /// <summary>
        /// Null until loadContent creates it, so Get must not be used before that.
        /// </summary>
        static NewGameMenu instance;

        public static NewGameMenu Get
        {
            get { return instance; }
        }

        public static void loadContent()
        {
            instance = new NewGameMenu();
        }

        public NewGameMenu()
            : base()
        {
            currentYPos = baseYPos;

            addOption("New game", "Start new game. This will erase your previous progress.");
            addOption("Continue", "Continue previous game.");
        }

        public override void setActive()
        {
            // Uses the controller that StoryMode.setupMenu created, so setupMenu has to run before
            // this menu is activated.
            this.Controller = StoryMode.Get.Controller;
        }

        public override void optionAccepted()
        {
            // Option 0 is "New game", following the order of the addOption calls in the
            // constructor.
            if (activeOption == 0)
            {
                SnakesGame.Get.setCurrentMenu(DifficultyChoiceMenu.Get);
            }
            else
            {
                LevelSelectionMenu.Get.IsStoryMode = true;
                SnakesGame.Get.setCurrentMenu(LevelSelectionMenu.Get);
            }
        }

        public override void back()
        {
            SnakesGame.Get.setCurrentMenu(MainMenu.Get);
        }
    }
}
