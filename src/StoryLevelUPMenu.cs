/*
 * A singleton level-up screen for story mode. Activating it takes and locks the story controller,
 * then fills the choice list with every perk the player does not already own. Update moves a
 * cursor that wraps around that list. On accept, it adds the chosen perk to the story perks and
 * opens the weapons-unlocked menu. Draw lists the perks with an arrow beside the cursor and shows
 * the selected perk's description in a strip below the box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Snakes
{
    public class StoryLevelUPMenu : Menu
    {
        static StoryLevelUPMenu instance;
        /// <summary>
        /// The list is rebuilt on each activation. Except keeps the order of getAllPerksList with
        /// owned perks removed.
        /// </summary>
        List<Player.Perk> possiblePerks = new List<Player.Perk>();

        Controller controller;
        bool win;
        int activePosition;
        
        public static StoryLevelUPMenu Get
        {
            get { return instance; }
        }

        new public static void loadContent()
        {
            instance = new StoryLevelUPMenu();
        }
        
        override public void setActive()
        {
            controller = StoryMode.Get.Controller;
            controller.Locked = true;
            possiblePerks.Clear();
            // check from all perks if player doesn't already have certain perk:
            possiblePerks.AddRange(Player.getAllPerksList().Except(StoryMode.Get.PlayerPerks));
            activePosition = 0;
        }

        override public void update(float time)
        {
            base.update(time);

            // The controller is updated here, so its Accept, Back and StepY readings are fresh for
            // this frame.
            controller.update(time);
            bool acceptPressed = controller.Accept;
            bool backPressed = controller.Back;
            // StepY is subtracted, so a positive StepY lowers the index.
            activePosition -= controller.StepY;
            // The cursor wraps at both ends. Stepping below 0 jumps to the last perk, and stepping
            // to Count returns to 0.
            if (activePosition < 0)
                activePosition = possiblePerks.Count - 1;
            if (activePosition == possiblePerks.Count)
                activePosition = 0;
            if (acceptPressed)
            {
                StoryMode.Get.PlayerPerks.Add(possiblePerks[activePosition]);
                SnakesGame.Get.setCurrentMenu(StoryWeaponsUnlockedMenu.Get);
            }
        }

        public bool Win
        {
            get { return win; }
            set { win = value; }
        }

        override public void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);

            Vector2 imgSize = new Vector2(32, 32);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Vector2 size = new Vector2(300, 300);
            // The 300 × 300 box is centred in the viewport, then shifted 60 pixels down.
            Vector2 pos = CommonTools.positionCenterIn(RenderTools.CurrentViewportSize, size) + new Vector2(0, 60);
            drawBackground(spriteBatch, pos, size, Color.White);

            RenderTools.drawTextLine(spriteBatch, pos + new Vector2(0, 10), new Vector2(size.X, 30), true, "Level UP!", Color.White, 1.2f);
            RenderTools.drawTextLine(spriteBatch, pos + new Vector2(0, 40), new Vector2(size.X, 30), true, "Choose new perk:", Color.White, 1.2f);

            for (int i = 0; i < possiblePerks.Count; i++)
            {
                // Rows start 80 pixels below the box top and sit 30 pixels apart. The arrow
                // occupies the 30-pixel left margin beside the active row.
                RenderTools.drawText(spriteBatch, Player.getPerkName(possiblePerks[i]), pos + new Vector2(30, 80 + 30 * i), 1.2f, Color.White);
                if (i == activePosition)
                    RenderTools.drawTexture2D(spriteBatch, arrow, pos + new Vector2(0.0f, 80 + 30 * i), imgSize, Color.White);
            }
            // The description strip sits 310 pixels below the box top and extends 30 pixels past
            // the box on each side.
            drawBackground(spriteBatch, pos + new Vector2(-30, 310), new Vector2(size.X + 60, 30), Color.White);
            RenderTools.drawTextLine(spriteBatch, pos + new Vector2(-30, 310), new Vector2(size.X + 60, 30), true, Player.getPerkDescription(possiblePerks[activePosition]), Color.White, 1.2f);
            drawAContinue(spriteBatch);

            spriteBatch.End();
        }
    }
    
}
