/*
 * Runs the screen shown when a story level ends, whether it was won or lost. setActive takes the
 * story mode's controller, locks it and resets a timer. update polls that controller and accepts
 * input at once after a win, or after one second after a loss. The input can advance to the next
 * level, retry, return to level selection or start a purchase. draw shows prompts that match those
 * choices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace Snakes
{
    public class StoryGameEndedMenu : Menu
    {
        private static StoryGameEndedMenu instance;
        public static StoryGameEndedMenu Get { get { return instance; } }

        public static void loadContent()
        {
            instance = new StoryGameEndedMenu();
        }

        public StoryGameEndedMenu()
        {
        }

        public override void setActive()
        {
            // Takes the story mode's controller and sets Locked on it; update calls that
            // controller's update itself each frame.
            controller = StoryMode.Get.Controller;
            controller.Locked = true;
            timeEnabled = 0f;
        }

        private float timeEnabled;
        private Controller controller;

        public override void update(float time)
        {
            base.update(time);

            controller.update(time);
            bool accept = controller.Accept;
            bool back = controller.Back;

            timeEnabled += time;

            // After a loss, input is ignored for the first second; after a win it is accepted at
            // once.
            if (timeEnabled > 1f || StoryMode.Get.Win)
            {
                if (accept)
                {
                    if (StoryMode.Get.Win)
                    {
                        // Without the full game, only a win on level 0 can advance; later levels
                        // need the Buy action below.
                        if (SnakesGame.Get.IsFullGameUnlocked || StoryMode.Get.ActiveLevel == 0)
                        {
                            ++StoryMode.Get.ActiveLevel;
                            StoryMode.Get.startIntro();
                            StoryMode.Get.HasEnded = false;
                            Autosaver.SaveNeeded = true;
                        }
                    }

                    if (!StoryMode.Get.Win)
                    {
                        // After a loss, Accept restarts the story mode's current level.
                        StoryMode.Get.start();
                        StoryMode.Get.HasEnded = false;
                        Autosaver.SaveNeeded = true;
                    }
                }

                if (back)
                {
                    Autosaver.SaveNeeded = true;
                    SnakesGame.Get.setCurrentMenu(LevelSelectionMenu.Get);
                    // Back returns to level selection with demo mode running.
                    SnakesGame.Get.startMode(DemoMode.Get);
                    StoryMode.Get.HasEnded = false;
                }

                if (!SnakesGame.Get.IsFullGameUnlocked && StoryMode.Get.ActiveLevel > 0 && controller.Buy)
                {
                    try
                    {
                        // CameFrom is set before buying, so the purchase message menu returns to
                        // this screen.
                        MessageMenu.Get.CameFrom = this;
                        SnakesGame.Get.buy(SnakesGame.Get.MainPlayerIndex);
                    }
                    catch (Exception e) { System.Diagnostics.Trace.WriteLine(e); }
                }
            }
        }


        public override void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (StoryMode.Get.Win)
            {
                if (SnakesGame.Get.IsFullGameUnlocked || StoryMode.Get.ActiveLevel == 0)
                {
                    // The prompts follow the same checks as update: below level 4 the prompt is
                    // "Next level", otherwise "Continue".
                    if (StoryMode.Get.ActiveLevel < 4)
                        drawControlInfo(spriteBatch, "Next level", "Return to level selection", false);
                    else
                        drawControlInfo(spriteBatch, "Continue", "Return to level selection", false);
                }
                else
                {
                    drawControlInfo(spriteBatch, "Buy full game", "Return to level selection", true);
                }
            }
            else
            {
                drawControlInfo(spriteBatch, "Try again", "Return to level selection", false);
            }

            spriteBatch.End();
        }
    }
}
