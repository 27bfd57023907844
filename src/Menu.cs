/*
 * Holds the UI textures and drawing helpers that all menus share, plus empty virtual update, draw
 * and setActive hooks for concrete menus to override. The static loadContent must run once before
 * any helper draws, because every helper reads the static textures it fills in. The helpers place
 * panels, button icons and captions at fixed screen coordinates through RenderTools.
 * drawBackground gives a panel a thin black frame underneath the background texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Snakes
{
    public class Menu
    {
        private static Texture2D fullscreenMenuBG;

        public static Texture2D FullscreenMenuBG
        {
            get { return fullscreenMenuBG; }
        }
        
        public static Texture2D aButton;
        public static Texture2D bButton;
        public static Texture2D xButton;
        public static Texture2D yButton;

        public static Texture2D arrow;

        public static Texture2D background;
        public static Texture2D greyGradientBG;
        public static Texture2D introBackground;
        
        public static void loadContent()
        {
            // Every texture comes from the game's content manager and is shared by all menus; a
            // subclass that hides loadContent with new does not call this one.
            fullscreenMenuBG = SnakesGame.Get.Content.Load<Texture2D>("UI/fullscreen_menu_bg");

            aButton = SnakesGame.Get.Content.Load<Texture2D>("UI/a_button");
            bButton = SnakesGame.Get.Content.Load<Texture2D>("UI/b_button");
            xButton = SnakesGame.Get.Content.Load<Texture2D>("UI/x_button");
            yButton = SnakesGame.Get.Content.Load<Texture2D>("UI/y_button");

            background = SnakesGame.Get.Content.Load<Texture2D>("UI/player_setup_background");
            victory = SnakesGame.Get.Content.Load<Texture2D>("UI/victory");
            defeat = SnakesGame.Get.Content.Load<Texture2D>("UI/defeat");

            arrow = SnakesGame.Get.Content.Load<Texture2D>("UI/arrow");
            greyGradientBG = SnakesGame.Get.Content.Load<Texture2D>("ui/menu/gradient");

            introBackground = SnakesGame.Get.Content.Load<Texture2D>("UI/intro_bg");
        }

        public virtual void update(float time)
        {
        }

        public virtual void draw(SpriteBatch spriteBatch)
        {
            
        }

        public virtual void setActive()
        {
            
        }

        /// <summary>
        /// Draws a panel with two rows: the X or A icon with caption a on top, and the B icon with
        /// caption b one icon height (64) lower. Captions sit 64 to the right of their icon and 16
        /// down. The panel starts 7 left of and 8 above the first icon, at (413, 442), and measures
        /// 450 by 148.
        /// </summary>
        public static void drawControlInfo(SpriteBatch spriteBatch, string a, string b, bool useX)
        {
            Vector2 buttonSize = new Vector2(64, 64);
            Vector2 position = new Vector2(420, 450);
            Vector2 bgSize = new Vector2(450, 148);
            drawBackground(spriteBatch, position - new Vector2(7, 8), bgSize, Color.White);

            RenderTools.drawTexture2D(spriteBatch, useX ? xButton : aButton, position, buttonSize, Color.White);
            RenderTools.drawText(spriteBatch, a, position + new Vector2(buttonSize.X, 16), 1.2f, Color.White);
            RenderTools.drawTexture2D(spriteBatch, bButton, position + new Vector2(0, buttonSize.Y), buttonSize, Color.White);
            RenderTools.drawText(spriteBatch, b, position + new Vector2(buttonSize.X, 16 + buttonSize.Y), 1.2f, Color.White);
        }

        public static void drawSmallBackground(SpriteBatch spriteBatch, Vector2 basePos, Vector2 size)
        {
            // Drawn 10 up and 10 left of basePos in white at half alpha, so the texture shows
            // through translucently.
            RenderTools.drawTexture2D(spriteBatch, background,
                                      basePos - new Vector2(10, 10), size,
                                      new Color(Color.White, 0.5f));
        }

        public static void drawAContinue(SpriteBatch spriteBatch)
        {
            Vector2 buttonSize = new Vector2(64, 64);
            // Anchored near the bottom right at x 880, shifted by CommonTools.AdjustmentFloat.
            Vector2 position = new Vector2(880 + CommonTools.AdjustmentFloat, 550);
            RenderTools.drawTexture2D(spriteBatch, aButton, position, buttonSize, Color.White);
            RenderTools.drawText(spriteBatch, "Continue", position + new Vector2(buttonSize.X, 16), 1.2f, Color.White);
        }

        private static Texture2D victory, defeat;
        public static void drawVictoryInfo(SpriteBatch spriteBatch,
                                    bool win, float height)
        {
            Vector2 MessageBoxSize = new Vector2(256, 64);

            // Centres the box horizontally and places it at the fraction height of the free
            // vertical space. On a 1280 by 720 viewport with height 0.25, this gives (1280 - 256)
            // * 0.5 = 512 and (720 - 64) * 0.25 = 164.
            var position = (new Vector2(spriteBatch.GraphicsDevice.Viewport.Width, 
                                        spriteBatch.GraphicsDevice.Viewport.Height)
                            - MessageBoxSize) * new Vector2(0.5f, height);

            if (!win)
            {
                RenderTools.drawTexture2D(spriteBatch, defeat,
                                          position,
                                          MessageBoxSize, Color.White);
            }
            else
            {
                RenderTools.drawTexture2D(spriteBatch, victory,
                                          position,
                                          MessageBoxSize, Color.White);
            }
        }

        public static void drawBackground(SpriteBatch spriteBatch, Vector2 position, Vector2 size, Color color)
        {
            float border = 2f;
            // The black square reaches border past every side and takes color's alpha, so the
            // frame fades with the panel. For position (413, 442) and size (450, 148) it covers
            // 454 by 152 from (411, 440). It is drawn first so that the background texture covers
            // all of it except the frame.
            RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, position - new Vector2(border), size + 2 * new Vector2(border), new Color(Color.Black, color.A));

            RenderTools.drawTexture2D(spriteBatch, background, position,
                size, color);
        }
    }
}
