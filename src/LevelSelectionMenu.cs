/*
 * A level picker shared by story and custom play. setActive takes the controller, starting level
 * and unlocked count from story mode, or opens every level to the shared menu input for custom
 * play. update moves and clamps the selection, flags levels past the second as needing the full
 * game, and on accept either starts the story intro or opens two-player setup. draw shows a large
 * preview above a row of thumbnails, darkening locked ones. loadContent creates the instance, so
 * Get is null until it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Snakes
{
    public class LevelSelectionMenu : Menu
    {
        static LevelSelectionMenu instance;
        public static LevelSelectionMenu Get { get { return instance; } }

        /// <summary>
        /// Images and names are read for indices 0 to NumLevels-1, and loadContent and the
        /// constructor each fill five entries.
        /// </summary>
        static Texture2D[] levelImages = new Texture2D[SnakesGame.NumLevels];
        List<string> levelsNames = new List<string>();

        bool isStoryMode;
        public bool IsStoryMode
        {
            get { return isStoryMode; }
            set { isStoryMode = value; }
        }

        Controller controller;
        int activeLevel;
        int unlockedLevels;
        bool showBuyFullGame;

        /// <summary>
        /// Names follow the same order as the images in loadContent.
        /// </summary>
        public LevelSelectionMenu()
        {
            levelsNames.Add("The Forest");
            levelsNames.Add("The Cave");
            levelsNames.Add("The Glacier");
            levelsNames.Add("The Tomb");
            levelsNames.Add("The Arena");

        }

        public static void loadContent()
        {
            instance = new LevelSelectionMenu();

            levelImages[0] = SnakesGame.Get.Content.Load<Texture2D>("models/levels/forest/forest_big");
            levelImages[1] = SnakesGame.Get.Content.Load<Texture2D>("models/levels/cave/cave_big");
            levelImages[2] = SnakesGame.Get.Content.Load<Texture2D>("models/levels/icyland/icyland_big");
            levelImages[3] = SnakesGame.Get.Content.Load<Texture2D>("models/levels/tomb/tomb_big");
            levelImages[4] = SnakesGame.Get.Content.Load<Texture2D>("models/levels/arena/arena_big");

        }

        /// <summary>
        /// Story mode uses its own locked controller and progress. Custom mode sets controller to
        /// null, so update reads MenuControlAccess and the buy check falls back to MainController.
        /// </summary>
        public override void setActive()
        {
            if(isStoryMode)
            {
                controller = StoryMode.Get.Controller;
                activeLevel = StoryMode.Get.ActiveLevel;
                unlockedLevels = StoryMode.Get.UnlockedLevels;
                controller.Locked = true;
            }
            else
            {
                controller = null; // prevent from using ActiveController
                activeLevel = 0;
                unlockedLevels = SnakesGame.NumLevels;
            }
        }

        public void optionAccepted()
        {
        }

        public void back()
        {
        }

        public override void update(float time)
        {
            base.update(time);

            // controls
            bool accept = false;
            bool back = false;

            if(isStoryMode)
            {
                // The story controller is not read elsewhere while this menu is shown, so it is
                // updated here each frame.
                controller.update(time);

                // Each step on the X axis moves the selection by one level.
                if (controller.StepX < 0) activeLevel--;
                if(controller.StepX > 0) activeLevel++;

                accept = controller.Accept;
                back = controller.Back;
            }
            else
            {
                if(MenuControlAccess.XChange < 0) activeLevel--;
                if(MenuControlAccess.XChange > 0) activeLevel++;

                accept = MenuControlAccess.Accept;
                back = MenuControlAccess.Back;
            }

            // clamp
            if(activeLevel < 0) activeLevel = 0;
            if(activeLevel >= SnakesGame.NumLevels) activeLevel = 4;

            // check unlocked
            showBuyFullGame = activeLevel >= 2 && !SnakesGame.Get.IsFullGameUnlocked;

            // Accept does nothing on levels that need the full game, and in story mode it also
            // does nothing on levels not yet unlocked.
            if(accept && !showBuyFullGame) 
            {
                if(isStoryMode)
                {
                    if(activeLevel < unlockedLevels)
                    {
                        StoryMode.Get.ActiveLevel = activeLevel;
                        StoryMode.Get.startIntro();
                    }
                }
                else
                {
                    // custom mode
                    CustomMode.Get.ActiveLevel = activeLevel;

                    // CustomMode.start later reads ActiveLevel to load the chosen level.
                    CustomMode.Get.setupPlayersSetupMenu(2);
                }
            }

            // Either the story controller or the main controller can trigger the purchase;
            // CameFrom lets the message menu return here.
            if(showBuyFullGame)
            {
                if( (controller != null && controller.Buy)
                 || (SnakesGame.Get.MainController != null && SnakesGame.Get.MainController.Buy) )
                {
                    // Exceptions from the purchase are written to the trace and swallowed, so the
                    // menu keeps running.
                    try
                    {
                        MessageMenu.Get.CameFrom = this;
                        SnakesGame.Get.buy(SnakesGame.Get.MainPlayerIndex);
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e);
                    }
                }
            }

            // Back always returns to the main menu, in story mode as well.
            if(back)
            {
                SnakesGame.Get.setCurrentMenu(MainMenu.Get);
            }
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            RenderTools.drawTexture2D(spriteBatch, Menu.greyGradientBG, Vector2.Zero, RenderTools.CurrentViewportSize, Color.White);

            // parameters
            Vector2 topLeft = new Vector2(168,540);
            // Thumbnails are 150x100 with 40 px gaps from x 168, giving left edges 168, 358, 548,
            // 738 and 928.
            Vector2 size = new Vector2(150,100);
            float distance = 40;

            Vector2 bigImageSize = new Vector2(630,420);
            // Only the big preview is centered horizontally; everything else uses fixed pixel
            // positions.
            Vector2 bigImagePos = new Vector2((RenderTools.CurrentViewportSize.X - bigImageSize.X)/2, 50);

            // draw big image
            RenderTools.drawTexture2D(spriteBatch, levelImages[activeLevel], bigImagePos, bigImageSize, Color.White);

            // if locked
            if(activeLevel >= unlockedLevels)
                RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, bigImagePos, bigImageSize, new Color(Color.Black, 0.8f));

            // level name
            if (activeLevel < unlockedLevels)
                RenderTools.drawTextLine(spriteBatch,
                    new Vector2(0, 480),
                    new Vector2(RenderTools.CurrentViewportSize.X, 30),
                    true,
                    levelsNames[activeLevel],
                    Color.White,
                    1.2f);

            // show buy full game!
            if (showBuyFullGame && activeLevel > 1 && activeLevel < unlockedLevels)
            {
                // The buy overlay shows only on unlocked levels, so levels locked by story
                // progress get just the plain darkening.
                RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, bigImagePos, bigImageSize, new Color(Color.Black, 0.8f));
                RenderTools.drawTexture2D(spriteBatch, Menu.xButton, new Vector2(563, 175), new Vector2(155, 155), Color.White);
                
                RenderTools.drawText(spriteBatch, "Buy full game", new Vector2(551, 307), 1.2f, Color.LightBlue);             
            }

            float x = topLeft.X;
            for(int i = 0; i < SnakesGame.NumLevels; i++)
            {
                bool isActive = i == activeLevel;

                float sizeChange = 20;
                // The selected thumbnail grows by 20 px on each side, shifting by -20 and
                // enlarging by 40 to 190x140 around the same center.
                Vector2 posDelta = isActive ? new Vector2(-sizeChange) : Vector2.Zero;
                Vector2 sizeDelta = isActive ? new Vector2(2*sizeChange) : Vector2.Zero;

                // draw
                RenderTools.drawTexture2D(spriteBatch, levelImages[i], new Vector2(x, topLeft.Y) + posDelta, size + sizeDelta, Color.White);

                // if locked
                if (i >= unlockedLevels || (!SnakesGame.Get.IsFullGameUnlocked && i > 1))
                    RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, new Vector2(x,topLeft.Y) + posDelta, size + sizeDelta, new Color(Color.Black, 0.8f));

                x += size.X + distance;
            }

            spriteBatch.End();
        }
    }
}
