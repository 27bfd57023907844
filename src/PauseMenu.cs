/*
 * A singleton pause menu, created by loadContent and reached through Get. Activating it pauses the
 * game and resets a timer that update advances. Accepted choices are ignored until 0.4 seconds
 * have passed, so an accept that arrives right after opening selects nothing. Resume unpauses the
 * game and locks all controllers. How to play and Options open their menus and record this menu as
 * CameFrom. Exit unpauses, shows the main menu, and sets and starts demo mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Snakes
{
    public class PauseMenu : ChoiceMenu
    {
        static PauseMenu instance;

        public static PauseMenu Get
        {
            get { return instance; }
        }

        new public static void loadContent()
        {
            instance = new PauseMenu();
        }

        float timePaused;

        public PauseMenu()
            : base()
        {
            currentYPos = baseYPos;
            addOption("Resume game", "Continue current game.");
            addOption("How to play", "Display game controls and items information.");
            addOption("Options", "Set up music, sound and vibration settings.");
            addOption("Exit", "Abandon current game and return to main menu.");
        }

        override public void setActive()
        {
            SnakesGame.Get.IsPaused = true;
            timePaused = 0.0f;
            // The previously active option's alpha is cleared before the selection goes back to
            // the first entry, Resume.
            options[activeOption].clearAlpha();
            activeOption = 0;
        }

        override public void optionAccepted()
        {
            float minPauseTime = 0.4f;
            // With a 0.4 threshold, an accept at 0.3 s after opening does nothing, while one at
            // 0.5 s runs the chosen option.
            if (timePaused > minPauseTime)
            {
                if (activeOption == 0)
                {
                    SnakesGame.Get.setCurrentMenu(null);
                    SnakesGame.Get.IsPaused = false;
                    Controller.lockAllControllers();
                }
                if (activeOption == 1)
                {
                    SnakesGame.Get.setCurrentMenu(ControlsMenu.Get);
                    // CameFrom tells the controls menu that it was opened from the pause menu.
                    ControlsMenu.Get.CameFrom = this;
                }
                if (activeOption == 2)
                {
                    SnakesGame.Get.setCurrentMenu(OptionsMenu.Get);
                    OptionsMenu.Get.CameFrom = this;
                }
                if (activeOption == 3)
                {
                    SnakesGame.Get.IsPaused = false;
                    SnakesGame.Get.setCurrentMenu(MainMenu.Get);
                    // The demo mode is both set as the current mode and started, so it replaces
                    // the abandoned game.
                    SnakesGame.Get.CurrentMode = DemoMode.Get;
                    SnakesGame.Get.startMode(DemoMode.Get);
                }
            }
        }

        override public void update(float time)
        {
            base.update(time);
            timePaused += time;
        }

        /// <summary>
        /// This empty override means the back input has no effect on this menu.
        /// </summary>
        override public void back()
        {
        }

        override public void draw(SpriteBatch spriteBatch)
        {
            // A dark red overlay at 0.8 alpha covers the whole viewport. The base class then draws
            // the options over it.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            RenderTools.drawTexture2D(
                spriteBatch,
                greyGradientBG,
                Vector2.Zero,
                RenderTools.CurrentViewportSize,
                new Color(Color.DarkRed, 0.8f));

            spriteBatch.End();
            
            base.draw(spriteBatch);
        }
    }
}
