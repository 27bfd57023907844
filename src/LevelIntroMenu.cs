/*
 * Shows the story text for the active story level, scrolling up over the intro background, and
 * then sends the player on when they accept. setActive takes the story controller, resets the
 * scroll and rebuilds the text. update scrolls faster while the aim input is pushed, stops the
 * scroll at a fixed height and handles Accept. At level 5, Accept returns to the main menu with
 * the demo mode and resets the level to 0. Otherwise it starts story mode directly when only one
 * level is unlocked, or opens the story player setup menu. draw reads introTexts[0], so setActive
 * must have run first.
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
    public class LevelIntroMenu : Menu
    {
        /// <summary>
        /// Set only by loadContent; Get returns null before that.
        /// </summary>
        private static LevelIntroMenu instance;

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static LevelIntroMenu Get
        {
            get { return instance; }
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
            instance = new LevelIntroMenu();
        }

        private List<PlayerSetupWindow> windows = new List<PlayerSetupWindow>();

        public LevelIntroMenu()
        {
        }

        /// <summary>
        /// Pixels the text has moved up from the bottom edge; draw places the text top at viewport
        /// height minus offset.
        /// </summary>
        private float offset = 0;

        /// <summary>
        /// Wrap width for the text, also used to center it horizontally.
        /// </summary>
        private float width = 600;

        /// <summary>
        /// Shared with StoryMode; setActive copies it from there.
        /// </summary>
        private Controller controller;

        /// <summary>
        /// Holds exactly one block after createTexts; draw reads index 0.
        /// </summary>
        private List<RenderTools.TextBlock> introTexts = new List<RenderTools.TextBlock>();

        private void createTexts()
        {
            // Cleared so that repeated activations don't pile up blocks and index 0 stays the
            // current level's text.
            introTexts.Clear();

            int levelId = StoryMode.Get.ActiveLevel;

            // Only ids 0 to 5 assign text; any other id leaves it null when it is wrapped.
            string text = null;

            if (levelId == 0)
            {
                text = "It all started one day when I was training in the forest. I was attacked with no warning by strange aggresors. Some of them were armed with weapons I have never seen before. I had no choice but to fight back and defeat them.";
            }

            if (levelId == 1)
            {
                text = "When I came back to my home, I saw more bodies... There was my father among them, still alive, but fataly wounded.\n\n\"Son, they were sent by my old time opponent, Rothroth the Great,\" he said. \"It seems that those new flashy weapons are much stronger than I expected... If you want to take revenge on him, you will need to learn to use them. Your wise uncle Wiseson will train you and show you the way to defeat Rothroth. Now my time has come. Good luck, son.\"\n\nThen he died.\n\nAfter I buried his body, I went for a journey to the place where my uncle lived. I had to cross the caves of High Mountains to get there. Unfortunately, some raiders set their camp in there, and simply didn't want to let me through.";
            }

            if (levelId == 2)
            {
                text = "When I finally arrived, I told my uncle Wiseson what happened.\n\n\"You need two things to defeat Rothroth the Great,\" he told me. \"First, you need to improve your skills. Go to the Northern Icyland and train with the clans warriors who live there. They will teach you how to handle your new weapons and provide you with theirs.\"\n\nI did as he told me.";
            }

            if (levelId == 3)
            {
                text = "The clans warriors said that I was a worthy foe, so I decided to return to uncle Wiseson.\n\n\"Good. Now you are ready for the second part,\" he said when I returned. \"You need to go to the Tomb of the Ancients and gather powerful weapons that are left there. However, you need to be aware that you might be not the only one who wants to get them.\"\n\nHe was totally right. The fight wasn't easy.";
            }

            if (levelId == 4)
            {
                text = "Uncle Wiseson told me that then I was ready to defeat Rothroth. He wished me good luck, and I admit I needed it.\n\nWhen I arrived at the Rothroth's palace, he shouted \"If you want to get me, you will need to fight me at my training arena. No one ever defeated me there!\"\n\nThere was nothing that could stop me from defeating him.";
            }

            if (levelId == 5)
            {
                // The ending text has three branches on difficulty: Beginner, Advanced, and any
                // other level. Credits follow.
                text = "His last words were \"That's impossible...\"\n\nI made it. Now my father's spirit could finally rest in peace.\n\n" + (StoryMode.Get.Difficulty == StoryMode.DifficultyLevel.Beginner ? "However, I'm just a beginner. It would be great if I could do the same on higher difficulty level." : (StoryMode.Get.Difficulty == StoryMode.DifficultyLevel.Advanced ? "And I did it as an advanced warrior. Will I be able to beat the insanity?" : "And now there's nothing that could stop me. Except another hardcore gamer, of course.\n\nThanks for playing the game. Hope you enjoyed it. Good luck in the duel mode.")) + "\n\n\n      Game by\n   Alex Sample\n   Northwind Pixel Works";
            }

            // Wrapped with scale 1.2, the same scale draw uses, so the line breaks fit the drawn
            // width.
            introTexts.Add(new RenderTools.TextBlock(CommonTools.breakTextIntoLines(width, text, 1.2f)));
        }

        /// <summary>
        /// Called when the menu becomes active.
        /// </summary>
        public override void setActive()
        {
            base.setActive();
            controller = StoryMode.Get.Controller;
            offset = 0;
            // The text is rebuilt on each activation because the active level and difficulty may
            // have changed.
            createTexts();
        }

        /// <summary>
        /// Updates the menu with passed time in seconds.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public override void update(float time)
        {
            base.update(time);

            controller.update(time);

            float mul = 1f;
            // Pushing Target past ±0.5 makes the scroll five times faster: 20 px/s becomes 100
            // px/s.
            if (controller.Target < -0.5f || controller.Target > 0.5f)
            {
                mul = 5f;
            }

            offset += 20 * time * mul;
            // The scroll stops at 87% of the viewport height. On a 720-pixel-high view that is
            // 626.4, leaving the text top about 94 pixels below the top edge.
            if (offset > RenderTools.CurrentViewportSize.Y * 0.87f)
            {
                offset = RenderTools.CurrentViewportSize.Y * 0.87f;
            }

            if (controller.Accept)
            {
                // Level 5 is the ending screen. The level is reset to 0 only after the menu and
                // mode are switched.
                if (StoryMode.Get.ActiveLevel == 5)
                {
                    SnakesGame.Get.setCurrentMenu(MainMenu.Get);
                    SnakesGame.Get.startMode(DemoMode.Get);
                    StoryMode.Get.ActiveLevel = 0;
                }
                else
                {
                    // With a single unlocked level there is nothing to choose, so the setup menu
                    // is skipped.
                    if (StoryMode.Get.UnlockedLevels == 1)
                    {
                        SnakesGame.Get.startMode(StoryMode.Get);
                    }
                    else
                    {
                        SnakesGame.Get.setCurrentMenu(StoryPlayerSetupMenu.Get);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        /// <param name="spriteBatch">Instance of SpriteBatch class.</param>
        public override void draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            RenderTools.drawTexture2D(spriteBatch, Menu.introBackground, Vector2.Zero, RenderTools.CurrentViewportSize, Color.White);
            // Left edge = center − width/2 − 90. The 10000 height keeps long text from being
            // clipped.
            RenderTools.drawTextLines(spriteBatch, new Vector2(RenderTools.CurrentViewportSize.X / 2 - width / 2 - 90, RenderTools.CurrentViewportSize.Y - offset), new Vector2(width, 10000), false, introTexts[0], Color.White, 1.2f);

            RenderTools.drawTexture2D(spriteBatch, Menu.aButton, RenderTools.CurrentViewportSize * new Vector2(0.69f, 0.85f), new Vector2(40, 40), Color.White);
            // The label starts 40 pixels right of the 40×40 button icon and 7 down, to line up
            // with it.
            RenderTools.drawText(spriteBatch, "Continue", RenderTools.CurrentViewportSize * new Vector2(0.69f, 0.85f) + new Vector2(40, 7), 1.2f, Color.White);

            spriteBatch.End();

            // Called after End, so anything the base menu draws lands on top of the intro.
            base.draw(spriteBatch);
        }
    }
}
