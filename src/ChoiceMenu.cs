/*
 * Shows a vertical list of options, each drawn as a Frame whose highlight fades in while it is the
 * active one, with the active option's description wrapped into a tooltip box below the list.
 * addOption places each Frame at currentYPos and then moves currentYPos down, so a subclass must
 * set currentYPos before adding options; draw then positions the tooltip from the final value.
 * update reads vertical steps and accept/back either from the assigned Controller or, when none is
 * set, from MenuControlAccess. It wraps the selection and calls the optionAccepted and back hooks
 * that subclasses override. Both static loadContent methods must run before anything is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    /// <summary>
    /// Menu class where the user selects from options divided on the screen.
    /// </summary>
    public class ChoiceMenu: Menu
    {
        /// <summary>
        /// Shared left edge for the option frames and the tooltip box.
        /// </summary>
        const int xPosition = 120;
        protected const int baseYPos = 150;
        /// <summary>
        /// Y position for the next added option; after all options are added it sits 60 below the
        /// last one. Example: starting at 150, three options land at 150, 210 and 270, leaving 330,
        /// so the tooltip is drawn at 375.
        /// </summary>
        protected int currentYPos;

        /// <summary>
        /// Index into both options and tooltipLines, which stay aligned because addOption appends
        /// one entry to each.
        /// </summary>
        protected int activeOption = 0;
        protected string caption;
        protected List<Frame> options = new List<Frame>();
        protected bool optionsEnabled = true;

        protected List<RenderTools.TextBlock> tooltipLines = new List<RenderTools.TextBlock>();
        static Texture2D tooltipBG;
        static Texture2D logo;

        /// <summary>
        /// When null, update takes input from MenuControlAccess instead.
        /// </summary>
        private Controller controller = null;

        public Controller Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        public ChoiceMenu() 
        {
        }

        public static void loadContent()
        {
            tooltipBG = SnakesGame.Get.Content.Load<Texture2D>("UI/tooltip_bg");
            logo = SnakesGame.Get.Content.Load<Texture2D>("UI/game_logo");
        }

        /// <summary>
        /// Draws the options, the tooltip of the active option and the logo.
        /// </summary>
        /// <param name="spriteBatch"></param>
        public override void draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            foreach (Frame frame in options)
            {
                frame.draw(spriteBatch);
            }

            // The tooltip box spans the width of one option frame and is 95 high.
            Vector2 tooltipPos = new Vector2(xPosition, currentYPos + 45);
            Vector2 tooltipSize = new Vector2(Frame.bgSize.X, 95);

            // The background starts 5 left of the text area and is 5 wider, so its right edge
            // still lines up with the frame width.
            spriteBatch.Draw(tooltipBG, new Rectangle((int)tooltipPos.X - 5, (int)tooltipPos.Y, (int)tooltipSize.X + 5, (int)tooltipSize.Y), new Color(Color.White, 1f));
            // The logo is 512x256, placed 650 pixels in from the viewport's right edge.
            spriteBatch.Draw(logo, new Rectangle(spriteBatch.GraphicsDevice.Viewport.Width - 650, 50, 512, 256), new Color(Color.White, 1f));

            // Indexes tooltipLines by activeOption, so at least one option must have been added
            // before draw runs.
            RenderTools.drawTextLines(spriteBatch, tooltipPos, tooltipSize, true, tooltipLines[activeOption], Color.Black, 1f);

            spriteBatch.End();
        }

        /// <summary>
        /// Adds a menu option with its description shown as a tooltip.
        /// </summary>
        /// <param name="text"></param>
        public void addOption(string text, string description)
        {
            options.Add(new Frame());
            options.Last().Position = new Vector2(xPosition, currentYPos);
            options.Last().Text = text;
            options.Last().Description = description;
            currentYPos += 60;

            // Wrapping uses the frame width minus 5, so lines fit inside the tooltip background.
            tooltipLines.Add(new RenderTools.TextBlock(CommonTools.breakTextIntoLines(Frame.bgSize.X - 5, description, 1f)));
        }

        /// <summary>
        /// Method called periodically in a regular circle.
        /// </summary>
        /// <param name="time">
        /// Time from the last call to this method.
        /// </param>
        public override void update(float time)
        {
            // The controller is updated first, so the StepY, Accept and Back values read below
            // belong to this frame.
            if (controller != null)
            {
                controller.update(time);
            }

            int deviceYChange = controller == null ? MenuControlAccess.YChange : controller.StepY;

            // A positive step lowers the index, moving the selection toward the top of the list.
            activeOption -= deviceYChange;
            // The selection wraps around at both ends. With three options, -1 becomes 2 and 3
            // becomes 0.
            if (activeOption < 0)
            {
                activeOption = options.Count - 1;
            }
            if (activeOption >= options.Count)
            {
                activeOption = 0;
            }

            // Only the active frame fades in; every other frame fades out.
            for (int i = 0; i < options.Count; i++)
            {
                options[i].updateAlpha(time, i == activeOption);
            }

            // Accept is checked before Back, so both hooks can run in the same update.
            if (controller == null ? MenuControlAccess.Accept : controller.Accept)
            {
                optionAccepted();
            }

            if (controller == null ? MenuControlAccess.Back : controller.Back)
            {
                back();
            }
        }

        public virtual void optionAccepted()
        {
        }

        public virtual void back()
        {
        }

        /// <summary>
        /// One option entry. It holds its own position, label and fade state, and it shares the
        /// background and highlight textures loaded by its static loadContent.
        /// </summary>
        public class Frame
        {
            private Vector2 position = Vector2.Zero;
            private string text = "";
            private string description = "";
            private float highlightAlpha = 0f;
            private static Texture2D background;
            private static Texture2D highlight;
            /// <summary>
            /// Used to center the label and to size and wrap the tooltip.
            /// </summary>
            public static Vector2 bgSize = new Vector2(340, 56);
            private Vector2 textSize;

            #region properties

            /// <summary>
            /// Gets and sets description of the item.
            /// It will not be displayed until this item is highlighted.
            /// </summary>
            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            /// <summary>
            /// Gets and sets text that is displayed for this frame.
            /// </summary>
            public string Text
            {
                get { return text; }
                set 
                { 
                    text = value;
                    // The unscaled text size is measured once here so draw does not measure it
                    // every frame; GameUI.MainFont must already be loaded when Text is set.
                    textSize = GameUI.MainFont.MeasureString(text);
                }

            }

            /// <summary>
            /// Gets or sets the position.
            /// </summary>
            public Vector2 Position
            {
                get { return position; }
                set { position = value; }
            }

            public void clearAlpha()
            {
                highlightAlpha = 0f;
            }

            #endregion

            public static void loadContent()
            {
                background = SnakesGame.Get.Content.Load<Texture2D>("UI/menu_option");
                highlight = SnakesGame.Get.Content.Load<Texture2D>("UI/menu_option_highlight");
            }


            /// <summary>
            /// Draws the frame and its text.
            /// </summary>
            /// <param name="spriteBatch">
            /// Current Sprite batch.</param>
            public void draw(SpriteBatch spriteBatch)
            {
                // The 512x64 image is drawn 4 pixels up and to the left of Position.
                Vector2 frameSize = new Vector2(512, 64);

                int diff = -4;
               
                spriteBatch.Draw(background, new Rectangle((int)position.X + diff, (int)position.Y + diff, (int)frameSize.X, (int)frameSize.Y), Color.White);
                // The highlight overlay reaches at most 80% opacity when highlightAlpha is 1.
                spriteBatch.Draw(highlight, new Rectangle((int)position.X + diff, (int)position.Y + diff, (int)frameSize.X, (int)frameSize.Y), new Color(Color.White, highlightAlpha * 0.8f));

                float fontScale = 1.5f;

                // Centers the 1.5x-scaled text inside bgSize and nudges it by 1.5 pixels. Example:
                // a measured size of (100,20) scales to (150,30), giving an offset of
                // ((340-150)/2, (56-30)/2) = (95,13) plus 1.5.
                spriteBatch.DrawString(GameUI.MainFont, Text, Position + new Vector2(1, 1) * 1.5f + (bgSize - fontScale * textSize) / 2f, Color.Black, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            }

            public void updateAlpha(float time, bool increase)
            {
                // Fades at 5 units per second, so a full fade in or out takes 0.2 seconds; the
                // clamp keeps the value between 0 and 1.
                highlightAlpha += time * (increase ? 1 : -1) * 5;
                highlightAlpha = MathHelper.Clamp(highlightAlpha, 0f, 1f);
            }
        }
    }

}
