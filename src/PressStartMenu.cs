/*
 * Shows the press-start screen and waits for the first controller whose Start or A button is down.
 * A signed-in player becomes the main player and moves the game to the main menu; otherwise the
 * sign-in guide is opened. loadContent creates the single instance returned by Get and loads its
 * texture, so Get is null until it runs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using System.Diagnostics;

namespace Snakes
{
    public class PressStartMenu : Menu
    {
        private static PressStartMenu instance;
        public static PressStartMenu Get { get { return instance; } }

        private static Texture2D pressStartTexture;

        public static new void loadContent()
        {
            instance = new PressStartMenu();

            pressStartTexture = SnakesGame.Get.Content.Load<Texture2D>("UI/press_start");
        }

        public PressStartMenu() : base() { }

        public override void update(float time)
        {
            bool anyButtonPressed = false;
            PlayerIndex pressedPlayerIndex = 0;

            // Checks controllers in Controller.PlayerIndices order and stops at the first one
            // pressed, so when two press in the same frame the earlier index wins.
            foreach (var i in Controller.PlayerIndices)
            {
                if (GamePad.GetState(i).Buttons.Start == ButtonState.Pressed
                || GamePad.GetState(i).Buttons.A == ButtonState.Pressed)
                {
                    pressedPlayerIndex = i;
                    anyButtonPressed = true;
                    break;
                }
            }

            if (anyButtonPressed)
            {
                if (Gamer.SignedInGamers[pressedPlayerIndex] != null)
                {
                    SnakesGame.Get.MainPlayerIndex = pressedPlayerIndex;	//Saved to MainPlayerIndex so that this player controls the game from now on

                    SnakesGame.Get.setCurrentMenu(MainMenu.Get);

                    Controller.lockAllControllers();

                    SnakesGame.Get.OpenDeviceSelector = true;
                }
                else
                {
                    // Any exception from opening the guide is written to the trace and ignored, so
                    // a press on a later frame simply tries again.
                    try
                    {
                        Guide.ShowSignIn(2, false);	//This opens the sign-in screen (if there is no Profile)
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e);
                    }
                }
            }
        }
        
        public override void draw(SpriteBatch spriteBatch)
        {
            // Begins and ends its own batch, so it must be called outside any active SpriteBatch
            // Begin and End pair.
            spriteBatch.Begin();

            RenderTools.drawTexture2D(spriteBatch, pressStartTexture,
                new Vector2(380, 550), new Vector2(512, 128), Color.White);

            spriteBatch.End();
        }
    }
}
