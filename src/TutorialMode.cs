/*
 * Runs a scripted tutorial as a numbered step machine on the level's first player, then hands over
 * to story mode. enter resets the step, disables the player's input and stops automatic item
 * creation; the controller must be set through its property before update. update fades each hint
 * in and checks the current step's condition only while the hint is fully opaque. A met condition
 * fades the hint out, and the step advances only once it is invisible. Steps 13 to 16 each place
 * one power-up near the player and wait until it is marked for removal. Step 17 waits 3 seconds.
 * Step 18, or Back on step 0, re-enables item creation and enters story mode. Nothing advances
 * while a menu is open.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    /// <summary>
    /// Tutorial game mode.
    /// </summary>
    public class TutorialMode : GameMode
    {

        /// <summary>
        /// −1 after the tutorial ends or is skipped; no case matches it, so nothing is checked or
        /// drawn.
        /// </summary>
        private int tutorialStep=0;
        private Controller controller;
        private bool tutorialDone = false;
        private Player player;
        /// <summary>
        /// Set by nextTutorialStep. It makes update fade the hint out instead of advancing the step
        /// at once.
        /// </summary>
        private bool currentStepDone = false;
        /// <summary>
        /// Hint opacity from 0 to 1, changed by 1 per second, so a full fade takes one second.
        /// </summary>
        private float tutorialInfoAlpha = 0f;
        /// <summary>
        /// Power-up placed by steps 13 to 16; null tells the step to place a new one.
        /// </summary>
        private Item currentItem = null;
        /// <summary>
        /// Seconds spent in step 17, reset to 0 at the end of step 16.
        /// </summary>
        private float currentStepTime = 0f;

        /// <summary>
        /// true if tutorial is passed or skipped
        /// </summary>
        public bool TutorialDone
        {
            get { return tutorialDone; }
            set { tutorialDone = value; }
        }

        /// <summary>
        /// Controller of the player.
        /// </summary>
        public Controller Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// Player taking the tutorial.
        /// </summary>
        public Player Player
        {
            get { return player; }
            set { player = value; }
        }

        /// <summary>
        /// Created when the type is initialized, so loadContent has nothing to do.
        /// </summary>
        private static TutorialMode instance = new TutorialMode();

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static TutorialMode Get
        {
            get { return instance; }
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
        }

        private void drawTutorialInfo(SpriteBatch spriteBatch, string text)
        {
            float textScale = 1f;

            // The box is the measured text plus 20×10 padding.
            Vector2 textSize = GameUI.MainFont.MeasureString(text)*textScale+new Vector2(20,10);
            // The hint sits centered horizontally in the safe area, with its bottom on the safe
            // area's bottom edge.
            Vector2 textPosition = new Vector2(RenderTools.getSafeArea().Left + (RenderTools.getSafeArea().Width - textSize.X) / 2, RenderTools.getSafeArea().Bottom - textSize.Y);
            // Background and text use the same alpha so they fade together.
            Menu.drawBackground(spriteBatch, textPosition, textSize, new Color(Color.White,tutorialInfoAlpha));

            RenderTools.drawTextLine(SnakesGame.Get.SpriteBatch, textPosition, textSize, true, text, new Color(Color.White, tutorialInfoAlpha), textScale);
        }

        private void nextTutorialStep()
        {
            currentStepDone = true;
        }

        private void setupTutorialItem()
        {
            currentItem.RemoveAfter = float.PositiveInfinity;
            int i = 0;
            Level.Get.addGameObject(currentItem);
            // Random positions are tried until three tests pass. The item must not overlap the
            // level body; that test is never relaxed. It must be at least 1 unit to the right of
            // the player, and the straight path from the player must not be blocked. Both of those
            // are dropped after 1000 tries.
            while (true)
            {
                currentItem.Position = player.Position + SnakesGame.Random.randomHalfVector2()*5f;
                bool blocked;
                Polygon.movingPointCollision(Level.Get.Colliders, player.Position, currentItem.Position, out blocked);
                i++;
                if (Level.Get.collideWithLevelBody(currentItem.Colliders).Count <= 0 && !(currentItem.Position.X-player.Position.X<1f && i<1000) && (!blocked || i>=1000))
                {
                    break;
                }
            }
        }

        private void updateTutorial(float time)
        {
            switch (tutorialStep)
            {
                // Accept starts the lesson and enables the player. Back skips the whole tutorial,
                // ends the same way as step 18 and sets the step to −1.
                case 0:
                    if (controller.Accept)
                    {
                        nextTutorialStep();
                        player.InputDisabled = false;
                        controller.Locked = true;
                    }
                    if (controller.Back)
                    {
                        tutorialStep = -1;
                        tutorialDone = true;
                        Level.Get.CreateItemsEnabled = true;
                        player.InputDisabled = false;
                        StoryMode.Get.enter();
                    }
                    break;
                case 1:
                    if (controller.StepX < 0 || controller.StepX>0)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 2:
                    if (controller.StepY < 0 || controller.StepY > 0)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 3:
                    // Keyboard aiming is read through Target rather than TargetVector, so both are
                    // checked.
                    if (controller.TargetVector!=Vector2.Zero || (controller is KeyboardController && controller.Target != 0))
                    {
                        nextTutorialStep();
                    }
                    break;
                case 4:
                    if (controller.Shoot)
                    {
                        nextTutorialStep();
                        controller.Locked = true;
                    }
                    break;
                case 5:
                    if (controller.Shoot)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 6:
                    if (controller.ChangeWeapon != 0)
                    {
                        nextTutorialStep();
                        controller.Locked = true;
                    }
                    break;
                case 7:
                    if (controller.Jump != 0)
                    {
                        nextTutorialStep();
                        controller.Locked = true;
                    }
                    break;
                case 8:
                    if (controller.Jump != 0)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 9:
                    // Passes once the shoot direction's Y part is above 0.8, that is, when aiming
                    // well upward.
                    if (player.getShootDirection().Y>0.8f)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 10:
                    if (controller.LaunchRope)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 11:
                    // Only a positive Jump counts here, while steps 7 and 8 accept any non-zero
                    // value.
                    if (controller.Jump > 0)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 12:
                    if (controller.LaunchRope)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 13:
                    if (currentItem == null)
                    {
                        currentItem = new HealthItem();
                        setupTutorialItem();
                    }
                    // The step ends once the item is marked for removal. The next step then sees
                    // null and places its own item.
                    if (currentItem.MarkedForRemove)
                    {
                        nextTutorialStep();
                        currentItem = null;
                    }
                    break;
                case 14:
                    if (currentItem == null)
                    {
                        currentItem = new AmmoItem();
                        setupTutorialItem();
                    }
                    if (currentItem.MarkedForRemove)
                    {
                        nextTutorialStep();
                        currentItem = null;
                    }
                    break;
                case 15:
                    if (currentItem == null)
                    {
                        currentItem = new ShieldItem();
                        setupTutorialItem();
                    }
                    if (currentItem.MarkedForRemove)
                    {
                        nextTutorialStep();
                        currentItem = null;
                    }
                    break;
                case 16:
                    if (currentItem == null)
                    {
                        currentItem = new ExtraDamageItem();
                        setupTutorialItem();
                    }
                    if (currentItem.MarkedForRemove)
                    {
                        nextTutorialStep();
                        // currentItem is left set here; the timer is reset for step 17.
                        currentStepTime = 0;
                    }
                    break;
                case 17:
                    currentStepTime += time;
                    // The 3 seconds count only after the hint is fully shown, because
                    // updateTutorial runs only at full opacity.
                    if (currentStepTime > 3)
                    {
                        nextTutorialStep();
                    }
                    break;
                case 18:
                    // Same ending as Back on step 0. The step is set to −1 after entering story
                    // mode.
                    tutorialDone = true;
                    Level.Get.CreateItemsEnabled = true;
                    StoryMode.Get.enter();
                    tutorialStep = -1;
                    break;
            }
        }

        private void drawTutorial(SpriteBatch spriteBatch)
        {
            switch (tutorialStep)
            {
                case 0:
                    drawTutorialInfo(spriteBatch, "Welcome to the tutorial. Press A to continue or B to skip the tutorial.");
                    break;
                case 1:
                    drawTutorialInfo(spriteBatch, "Move left stick left/right to walk left/right.");
                    break;
                case 2:
                    drawTutorialInfo(spriteBatch, "Now move left stick up/down to aim up/down.");
                    break;
                case 3:
                    drawTutorialInfo(spriteBatch, "You can also aim using right stick.");
                    break;
                case 4:
                    drawTutorialInfo(spriteBatch, "To attack with your current weapon, press right trigger.");
                    break;
                case 5:
                    drawTutorialInfo(spriteBatch, "You can also attack by pressing Y.");
                    break;
                case 6:
                    drawTutorialInfo(spriteBatch, "To switch your current weapon, press left bumper or right bumper.");
                    break;
                case 7:
                    drawTutorialInfo(spriteBatch, "Press left trigger to jump.");
                    break;
                case 8:
                    drawTutorialInfo(spriteBatch, "You can also jump by pressing B.");
                    break;
                case 9:
                    drawTutorialInfo(spriteBatch, "Now, aim upwards using left stick or right stick.");
                    break;
                case 10:
                    drawTutorialInfo(spriteBatch, "Press A to throw the rope.");
                    break;
                case 11:
                    drawTutorialInfo(spriteBatch, "To release the rope, press left trigger or B (similarly to jump).");
                    break;
                case 12:
                    drawTutorialInfo(spriteBatch, "You can also throw the rope by pressing left stick or right stick.");
                    break;
                case 13:
                    drawTutorialInfo(spriteBatch, "There are four power-ups in the game. The first one is health pack. It heals you.");
                    break;
                case 14:
                    drawTutorialInfo(spriteBatch, "The second is ammo pack. It instantly reloads all your weapons.");
                    break;
                case 15:
                    drawTutorialInfo(spriteBatch, "Energy shield absorbs some damage before you get hurt. Lasts for only 10 seconds.");
                    break;
                case 16:
                    drawTutorialInfo(spriteBatch, "The last, extra damage, increases damage you do to enemies. Lasts for 10 seconds too.");
                    break;
                case 17:
                    drawTutorialInfo(spriteBatch, "Now you are ready to defeat your first opponent. Good luck!");
                    break;
            }
        }

        /// <summary>
        /// Update game with passed time.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public override void update(float time)
        {
            base.update(time);

            // While any menu is shown, fades and steps are frozen.
            if (SnakesGame.Get.CurrentMenu != null)
            {
                return;
            }

            if (currentStepDone)
            {
                // For example, at 60 frames per second alpha drops from 1 to 0 in about 60 frames,
                // and only then does the step increase.
                tutorialInfoAlpha -= time;
                if (tutorialInfoAlpha <= 0)
                {
                    tutorialStep++;
                    currentStepDone = false;
                }
            }
            else
            {
                if (tutorialInfoAlpha < 1f)
                {
                    tutorialInfoAlpha += time;
                }
            }
            tutorialInfoAlpha = MathHelper.Clamp(tutorialInfoAlpha, 0, 1);

            // Inputs during fade-in or fade-out are ignored, so a press cannot end two steps back
            // to back.
            if (tutorialInfoAlpha == 1f)
            {
                updateTutorial(time);
            }
        }

        /// <summary>
        /// Draw all GameObjects.
        /// </summary>
        /// <param name="spriteBatch">Instance of SpriteBatch class.</param>
        public override void draw(SpriteBatch spriteBatch)
        {
            base.draw(spriteBatch);

            // Hints are drawn in their own batch after the base mode has drawn, so they appear on
            // top.
            spriteBatch.Begin();

            drawTutorial(spriteBatch);

            spriteBatch.End();
        }

        /// <summary>
        /// Called when the player enters this GameMode.
        /// </summary>
        public override void enter()
        {
            base.enter();

            currentStepDone = false;
            tutorialStep = 0;

            currentItem = null;

            // Always player 0. Its input stays off until step 0 is accepted or skipped.
            player = Level.Get.Players[0];
            player.InputDisabled = true;
            Level.Get.CreateItemsEnabled = false;
        }

        /// <summary>
        /// Called when player died.
        /// </summary>
        /// <param name="player">Player instance.</param>
        public override void playerDied(Player player)
        {
        }

        /// <summary>
        /// Called when the player leave this GameMode.
        /// </summary>
        public override void onLeave()
        {
            // The controller is cleared too, so it must be assigned again before the mode is next
            // updated.
            base.onLeave();
            player = null;
            controller = null;
            currentItem = null;
        }
    }
}
