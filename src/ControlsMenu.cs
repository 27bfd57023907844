using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    /// <summary>
    /// Menu that displays instructions for controller.
    /// </summary>
    public class ControlsMenu : Menu
    {
        private static ControlsMenu instance;

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static ControlsMenu Get
        {
            get { return instance; }
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
            instance = new ControlsMenu();
            controls = SnakesGame.Get.Content.Load<Texture2D>("UI/pad/pad");
        }

        private Menu cameFrom;

        /// <summary>
        /// Menu that was active before the reference menu.
        /// </summary>
        public Menu CameFrom
        {
            get { return cameFrom; }
            set { cameFrom = value; }
        }

        public ControlsMenu()
        {
        }

        /// <summary>
        /// Called when the menu becomes active.
        /// </summary>
        public override void setActive()
        {
        }

        /// <summary>
        /// Updates the menu with passed time in seconds.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public override void update(float time)
        {
            base.update(time);

            // Either Back or Accept returns to the menu that opened this one.
            if (MenuControlAccess.Back || MenuControlAccess.Accept)
            {
                SnakesGame.Get.setCurrentMenu(CameFrom);
            }
        }

        public static Texture2D controls;

        /// <summary>
        /// Draws the menu.
        /// </summary>
        /// <param name="spriteBatch">Instance of SpriteBatch class.</param>
        public override void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // The controller image is stretched over the whole viewport.
            RenderTools.drawTexture2D(spriteBatch, controls, Vector2.Zero, RenderTools.CurrentViewportSize, Color.White);

            spriteBatch.End();
        }
    }
}
