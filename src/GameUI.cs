/*
 * Draws the in-game HUD and the debug overlays using static textures and a font that loadContent
 * must load first. drawForPlayer draws a health bar and an ammo bar at the player's side of the
 * safe area, then lets the current game mode add its own per-player UI inside the same sprite
 * batch. drawCommon draws a shared minimap centred at the top of the window. drawDebugInfo can
 * shade the area outside the safe area and prints debug text. Enabled controls the bars and the
 * minimap, but not the mode's UI or the debug output.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Snakes
{
    public class GameUI
    {
        private static Texture2D HealthBar;
        private static Texture2D AmmoBar;
        private static Texture2D BlackScreen;

        private bool enabled;
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        private static SpriteFont mainFont;
    
        public static void loadContent()
        {
            BlackScreen = SnakesGame.Get.getContent().Load<Texture2D>("ui/black");
            HealthBar = SnakesGame.Get.getContent().Load<Texture2D>("ui/healthbar");
            AmmoBar = SnakesGame.Get.getContent().Load<Texture2D>("ui/ammobar");
            // The font is also exposed through MainFont, which text wrapping and the options menu
            // measure text with.
            mainFont = SnakesGame.Get.getContent().Load<SpriteFont>("Pericles");
        }

        private void drawSafeArea(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // Four black strips at alpha 70 shade the margins outside the safe area. The left and
            // top margins are reused for the right and bottom strips, so the shading is symmetric.
            RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, new Vector2(0, 0), new Vector2(RenderTools.getSafeArea().Left, RenderTools.CurrentViewportSize.Y), new Color(0, 0, 0, 70));
            RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, new Vector2(0, 0), new Vector2(RenderTools.CurrentViewportSize.X, RenderTools.getSafeArea().Top), new Color(0, 0, 0, 70));
            RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, new Vector2(RenderTools.CurrentViewportSize.X - RenderTools.getSafeArea().Left, 0), new Vector2(RenderTools.getSafeArea().Left, RenderTools.CurrentViewportSize.Y), new Color(0, 0, 0, 70));
            RenderTools.drawTexture2D(spriteBatch, RenderTools.WhiteSquare, new Vector2(0, RenderTools.CurrentViewportSize.Y - RenderTools.getSafeArea().Top), new Vector2(RenderTools.CurrentViewportSize.X, RenderTools.getSafeArea().Top), new Color(0, 0, 0, 70));
            spriteBatch.End();
        }

        public void drawCommon(SpriteBatch spriteBatch)
        {
            if (!enabled)
                return;

            drawMinimap(spriteBatch);
        }

        public void drawForPlayer(SpriteBatch spriteBatch, Player player)
        {
            // Begin is called before the Enabled check, so the mode's player UI below is always
            // drawn inside an open batch.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (enabled)
            {
                Viewport vp = spriteBatch.GraphicsDevice.Viewport;
                Vector2 screenSize = new Vector2(vp.Width, spriteBatch.GraphicsDevice.Viewport.Height);

                for (int i = 0; i < SnakesGame.Get.PlayersCount; i++)
                {
                    int spacing = 1;

                    Rectangle area = RenderTools.getSafeArea();
                    // Subtracts the viewport's X from the safe area's position, converting it into
                    // coordinates relative to the current viewport.
                    area.Location = new Point(area.Location.X - spriteBatch.GraphicsDevice.Viewport.X, area.Location.Y);

                    int barHeight = 13;
                    int internalSpacing = 5;
                    int barWidth = 160;

                    int x;

                    // Even player ids get bars at the left edge of the safe area; odd ids get them
                    // at the right edge minus the 160 px bar width.
                    if (player.Id % 2 == 0)
                        x = area.Left;
                    else
                        x = area.Right - barWidth;

                    //healthbar
                    spriteBatch.Draw(RenderTools.WhiteSquare, new Rectangle(x - spacing, area.Top - spacing, barWidth + 2 * spacing, barHeight + 2 * spacing), Color.Black); //shadow
                    // The bar width is 160 px scaled by HealthBarValue, so a value of 0.5 draws 80
                    // px, while the black shadow behind it stays full width plus one pixel on each
                    // side.
                    spriteBatch.Draw(HealthBar, new Rectangle(x, area.Top, (int) (barWidth * player.HealthBarValue), barHeight), Color.White);

                    //ammobar
                    spriteBatch.Draw(RenderTools.WhiteSquare, new Rectangle(x - spacing, area.Top + internalSpacing + barHeight - spacing, barWidth + 2 * spacing, barHeight + 2 * spacing), Color.Black); //shadow
                    // The ammo bar sits one bar height plus 5 px (18 px) below the health bar and
                    // scales with AmmoBarValue.
                    spriteBatch.Draw(AmmoBar, new Rectangle(x, area.Top + internalSpacing + barHeight, (int) (barWidth * player.AmmoBarValue), barHeight), Color.White);
                }
            }
            
            SnakesGame.Get.CurrentMode.drawPlayerUI(spriteBatch, player);

            spriteBatch.End();
        }

        /// <summary>
        /// The main font - pericles.
        /// </summary>
        public static SpriteFont MainFont { get { return mainFont; } set { mainFont = value; } }

        public void drawDebugInfo(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (Debug.drawSafeArea)
                drawSafeArea(spriteBatch);

            // The adjustment float is shown only while it differs from its initial value, while
            // Debug.screenDrawString is always printed at y 75.
            spriteBatch.Begin();
            //debug adjustment float
            if (CommonTools.AdjustmentFloat != CommonTools.AdjustmentFloatInitValue)
                spriteBatch.DrawString(mainFont, "Adjustment float: " + CommonTools.AdjustmentFloat, new Vector2(0f, 50f), Color.LightGreen, 0f, new Vector2(0f), 1f, SpriteEffects.None, 0.5f);

            spriteBatch.DrawString(mainFont, Debug.screenDrawString, new Vector2(0f, 75f), Color.LightGreen, 0f, new Vector2(0f), 1f, SpriteEffects.None, 0.5f);
            spriteBatch.End();
        }

        public void drawMinimap(SpriteBatch spriteBatch)
        {
            //measurements
            float scaleCoef = 3f;
            Rectangle safeArea = RenderTools.getSafeArea();
            // Each level unit becomes 3 pixels, and the map is centred horizontally in the window
            // and aligned to the top of the safe area.
            Vector2 minimapSize = Level.Get.Size * scaleCoef;
            Vector2 uLMinimapCorner = new Vector2((SnakesGame.Get.Window.ClientBounds.Width - minimapSize.X) / 2, safeArea.Top);

            float borderWidth = 1f;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            //draw border
            spriteBatch.Draw(RenderTools.WhiteSquare, new Rectangle((int) (uLMinimapCorner.X - borderWidth), (int) (uLMinimapCorner.Y - borderWidth), (int) (minimapSize.X + 2 * borderWidth), (int) (minimapSize.Y + 2 * borderWidth)), Color.Black);
            //draw the map
            spriteBatch.Draw(Level.Get.Minimap, new Rectangle((int) uLMinimapCorner.X, (int) uLMinimapCorner.Y, (int) minimapSize.X, (int) minimapSize.Y), Color.White);

            //draw the players
            float playerWidth = 2.0f;

            for (int i = 0; i < SnakesGame.Get.PlayersCount; i++)
            {
                // Level Y grows upward but screen Y grows downward, so positions are measured up
                // from the minimap's bottom edge. For a level 100 units high, the map is 300 px
                // tall, and a player at Y 0 gets a disc whose top is 300 - 2 = 298 px below the
                // corner.
                Player player = Level.Get.Players[i];
                // Dead players are skipped; each live player gets a black disc 2 px larger on each
                // side, drawn under a disc in the player's eye colour.
                if (player.IsDead)
                    continue;

                //shadow
                spriteBatch.Draw(RenderTools.WhiteDisc, new Rectangle((int) (uLMinimapCorner.X + player.Position.X * scaleCoef - playerWidth) - 2, (int) (uLMinimapCorner.Y + minimapSize.Y - (player.Position.Y * scaleCoef + playerWidth)) - 2, (int) (playerWidth * 2) + 4, (int) (playerWidth * 2) + 4), Color.Black);
                //player
                spriteBatch.Draw(RenderTools.WhiteDisc, new Rectangle((int) (uLMinimapCorner.X + player.Position.X * scaleCoef - playerWidth), (int) (uLMinimapCorner.Y + minimapSize.Y - (player.Position.Y * scaleCoef + playerWidth)), (int) (playerWidth * 2), (int) (playerWidth * 2)), new Color(player.EyesColor));
            }

            spriteBatch.End();
        }
    }
}
