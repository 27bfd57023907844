/*
 * A singleton story-mode loadout screen built around a PlayerSetupWindow. Activating it hands the
 * story controller to the window, centres the window, and loads the story perks. Weapons are
 * randomized only on the first opening. Each update runs the window. Once the window reports
 * ready, its primary, secondary and melee weapon ids replace the story weapon list and story mode
 * starts. The back input returns to level selection.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class StoryPlayerSetupMenu : Menu
    {
        PlayerSetupWindow window = new PlayerSetupWindow();
        bool firstTimeOpen = true;

        Controller controller;

        static StoryPlayerSetupMenu instance;

        public static StoryPlayerSetupMenu Get
        {
            get { return StoryPlayerSetupMenu.instance; }
        }

        new public static void loadContent()
        {
            instance = new StoryPlayerSetupMenu();
        }

        public bool FirstTimeOpen
        {
            get { return firstTimeOpen; }
            set { firstTimeOpen = value; }
        }

        public void newGame()
        {
        }

        override public void setActive()
        {
            base.setActive();
            // IsReady is reset so that a ready state left from an earlier opening cannot start the
            // mode on the first update.
            window.IsReady = false;
            controller = StoryMode.Get.Controller;
            controller.Locked = true;
            window.ActiveController = controller;
            window.IsStoryMode = true;
            // The window is centred, then shifted 35 pixels up and left.
            window.Position = CommonTools.positionCenterIn(RenderTools.CurrentViewportSize, window.Size) - new Vector2(35.0f, 35.0f);
            window.readPerksFromStoryMode();
            // This flag keeps later openings from rerolling weapons. Setting FirstTimeOpen back to
            // true makes the next activation randomize again.
            if (firstTimeOpen)
            {
                window.randomizeWeapons();
                firstTimeOpen = false;
            }
        }

        override public void update(float time)
        {
            base.update(time);
            window.update(time);
            if (window.IsReady)
            {
                // The list is cleared first, so repeated starts do not pile up old ids.
                StoryMode.Get.PlayerWeapons.Clear();
                // Ids are stored primary first, then secondary, then melee.
                foreach (int id in window.PrimaryWeapons.Concat(window.SecondaryWeapons.Concat(window.MeleeWeapons)))
                {
                    StoryMode.Get.PlayerWeapons.Add(id);
                }
                
                SnakesGame.Get.startMode(StoryMode.Get);
            }
            if (controller.Back)
            {
                SnakesGame.Get.setCurrentMenu(LevelSelectionMenu.Get);
            }
        }

        override public void draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            RenderTools.drawTexture2D(
                spriteBatch,
                introBackground,
                Vector2.Zero,
                RenderTools.CurrentViewportSize,
                Color.White);

            spriteBatch.End();

            // The window and base menu are drawn after the background batch ends, so they appear
            // on top of the full-screen background.
            window.draw(spriteBatch);
            base.draw(spriteBatch);
        }
    }
}
