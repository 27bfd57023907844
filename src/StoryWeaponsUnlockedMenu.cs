/*
 * After a story level, lists the weapons that became available with the latest unlock, then moves
 * to the story game-ended menu when Accept is pressed. The list is the weapons for
 * UnlockedLevels−1 minus those for UnlockedLevels−2. When the active level is 4, draw shows
 * nothing and update moves on at once. The Win flag is stored but not read here.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    public class StoryWeaponsUnlockedMenu : Menu
    {
        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static StoryWeaponsUnlockedMenu Get
        {
            get { return instance; }
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
            instance = new StoryWeaponsUnlockedMenu();
        }

        /// <summary>
        /// Set by loadContent; Get returns null before that.
        /// </summary>
        private static StoryWeaponsUnlockedMenu instance;

        private List<int> unlockedWeapons = new List<int>();
        private Controller controller;
        /// <summary>
        /// Set through Win; nothing here reads it.
        /// </summary>
        private bool win;

        public StoryWeaponsUnlockedMenu()
        {
        }

        public override void setActive()
        {
            controller = StoryMode.Get.Controller;
            controller.Locked = true;

            unlockedWeapons.Clear();

            // For example, with UnlockedLevels at 3 the list is level 2's weapons minus level 1's.
            // Except also drops duplicate ids.
            List<int> a = new List<int>(Weapon.getUnlockedWeaponsForLevel(StoryMode.Get.UnlockedLevels-1));
            List<int> b = new List<int> (Weapon.getUnlockedWeaponsForLevel(StoryMode.Get.UnlockedLevels-2));

            unlockedWeapons.AddRange(a.Except(b));
        }

        public override void update(float time)
        {
            base.update(time);

            controller.update(time);
            bool accept = controller.Accept;

            // At level 4 the screen is skipped: the first update goes straight to the ended menu
            // without waiting for input.
            if (accept || StoryMode.Get.ActiveLevel==4)
            {
                SnakesGame.Get.setCurrentMenu(StoryGameEndedMenu.Get);
            }
        }

        public bool Win
        {
            get { return win; }
            set { win = value; }
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            if (StoryMode.Get.ActiveLevel == 4)
            {
                return;
            }

            base.draw(spriteBatch);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Vector2 gameEndedSize = new Vector2(370,250);
            // The 370×250 box is centered on the viewport and shifted 60 pixels down.
            Vector2 gameEndedPosition = RenderTools.CurrentViewportSize.positionCenterIn(gameEndedSize) + new Vector2(0,60);
            Menu.drawBackground(spriteBatch, gameEndedPosition, gameEndedSize, Color.White);

            RenderTools.drawTextLine(spriteBatch, gameEndedPosition + new Vector2(0, 10), new Vector2(gameEndedSize.X, 30), true, "New weapons unlocked!", Color.White, 1.2f);
            for (int i = 0; i < unlockedWeapons.Count; i++)
            {
                // Rows are 30 pixels apart, starting 50 below the box top, so the third weapon is
                // at 110.
                RenderTools.drawText(spriteBatch, Weapon.getDescriptionById(unlockedWeapons[i]).name, gameEndedPosition + new Vector2(30, 50 + 30 * i), 1.2f, Color.White);
            }

            Menu.drawAContinue(spriteBatch);

            spriteBatch.End();
        }
    }
}
