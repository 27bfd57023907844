using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    /// <summary>
    /// Menu that displays a simple message.
    /// </summary>
    public class MessageMenu : Menu
    {
        private static MessageMenu instance;

        private string message;

        /// <summary>
        /// Message to display.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static MessageMenu Get
        {
            get { return instance; }
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
            instance = new MessageMenu();
        }

        public MessageMenu()
        {
        }

        private Menu cameFrom;

        /// <summary>
        /// Menu that was active before this menu.
        /// </summary>
        public Menu CameFrom
        {
            get { return cameFrom; }
            set { cameFrom = value; }
        }

        private Controller controller;

        /// <summary>
        /// Menu controller.
        /// </summary>
        public Controller Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// Called when the menu becomes active.
        /// </summary>
        public override void setActive()
        {
            // Requests a save when the message follows the end of a story game.
            if (CameFrom is StoryGameEndedMenu)
            {
                Autosaver.SaveNeeded = true;
            }
        }

        /// <summary>
        /// Updates the menu with passed time in seconds.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public override void update(float time)
        {
            base.update(time);

            // Controller must be assigned before the menu is updated.
            controller.update(time);
            bool accept = controller.Accept;

            if (accept)
            {
                // Returns to the previous menu and locks the main controller so the same press
                // does not also act there.
                SnakesGame.Get.CurrentMenu = cameFrom;
                if (SnakesGame.Get.MainController != null)
                {
                    SnakesGame.Get.MainController.Locked = true;
                }
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        /// <param name="spriteBatch">Instance of SpriteBatch class.</param>
        public override void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);


            Vector2 messagePosition = new Vector2(300, 315);

            // The 715×100 background starts 30 units left and 17 up from the text.
            Menu.drawBackground(spriteBatch, messagePosition-new Vector2(30,17), new Vector2(715,100), Color.White);
            RenderTools.drawText(spriteBatch, message, messagePosition, 1.2f, Color.White);

            Menu.drawAContinue(spriteBatch);

            spriteBatch.End();
        }
    }
}
