/*
 * Turns keyboard input into the fields of a Controller each frame, using one of two key layouts
 * selected by ControlScheme. Layout 0 uses WASD with Q, E, Tab, 1 and 2; layout 1 uses the arrow
 * keys with Right Shift, Right Control, Enter and the bracket keys. The previous frame's state is
 * kept so that press-type inputs fire only on the frame a key goes down, while movement, aim and
 * shooting follow held keys. Nothing is read on Xbox.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    class KeyboardController : Controller
    {
        private KeyboardState previousKeyboardState;
        private KeyboardState keyboardState;

        int controlScheme;

        public int ControlScheme
        {
            get { return controlScheme; }
            set { controlScheme = value; }
        }

        public KeyboardController(int controlScheme)
        {
            this.controlScheme = controlScheme;
        }

        /// <summary>
        /// True only on the frame the key changes from up to down, so holding a key yields true
        /// once.
        /// </summary>
        private bool isKeyThrust(KeyboardState keyboardState, KeyboardState previousKeyboardState, Keys key)
        {
            return (keyboardState.IsKeyDown(key) && !previousKeyboardState.IsKeyDown(key));
        }

        public override void update(float time)
        {
            base.update(time);
            updateFromKeyboard();
        }

        public void updateFromKeyboard()
        {
            if (SnakesGame.IsXbox)
            {
                return;
            }

            // The states are swapped before the Locked check, so they stay current while locked,
            // and a key held through unlocking is not seen as a new press.
            previousKeyboardState = keyboardState;
            keyboardState = Keyboard.GetState();

            // Any scheme other than 0 or 1 leaves every input untouched.
            if (controlScheme == 1)
            {
                // While locked, nothing is set. The lock lifts only once both the shoot/accept key
                // and the jump/back key are released, and input is read again from the next frame.
                if (Locked)
                {
                    if (keyboardState.IsKeyUp(Keys.RightControl)
                        && keyboardState.IsKeyUp(Keys.RightShift))
                    {
                        Locked = false;
                    }
                    return;
                }

                if (isKeyThrust(keyboardState, previousKeyboardState, Keys.OemOpenBrackets))
                {
                    changeWeapon = -1;
                }

                if (isKeyThrust(keyboardState, previousKeyboardState, Keys.OemCloseBrackets))
                {
                    changeWeapon = 1;
                }

                // With both keys held, the later check wins, so Right gives Move 1.
                if (keyboardState.IsKeyDown(Keys.Left))
                {
                    Move = -1;
                }

                if (keyboardState.IsKeyDown(Keys.Right))
                {
                    Move = 1;
                }

                if (keyboardState.IsKeyDown(Keys.Up))
                {
                    Target = 1;
                }
                if (keyboardState.IsKeyDown(Keys.Down))
                {
                    target = -1;
                }

                // Right Shift is both jump and Back, and Right Control is both shoot (held) and
                // Accept (pressed), so menus and gameplay share the same keys.
                jump = isKeyThrust(keyboardState, previousKeyboardState, Keys.RightShift) ? 1.0f : 0.0f;
                launchRope = isKeyThrust(keyboardState, previousKeyboardState, Keys.Enter);
                shoot = keyboardState.IsKeyDown(Keys.RightControl);

                // Step values are press-only. When both keys go down on the same frame, Left wins
                // over Right and Down wins over Up.
                StepX = isKeyThrust(keyboardState, previousKeyboardState, Keys.Left) ? -1 : (isKeyThrust(keyboardState, previousKeyboardState, Keys.Right) ? 1 : 0);
                StepY = isKeyThrust(keyboardState, previousKeyboardState, Keys.Down) ? -1 : (isKeyThrust(keyboardState, previousKeyboardState, Keys.Up) ? 1 : 0);

                Accept = isKeyThrust(keyboardState, previousKeyboardState, Keys.RightControl);
                Back = isKeyThrust(keyboardState, previousKeyboardState, Keys.RightShift);
            }

            if (controlScheme == 0)
            {
                if (Locked)
                {
                    if (keyboardState.IsKeyUp(Keys.Tab)
                        && keyboardState.IsKeyUp(Keys.Q))
                    {
                        Locked = false;
                    }
                    return;
                }

                if (isKeyThrust(keyboardState, previousKeyboardState, Keys.D1))
                {
                    changeWeapon = -1;
                }
                
                
                if (isKeyThrust(keyboardState, previousKeyboardState, Keys.D2))
                {
                    changeWeapon = 1;
                }

                if (keyboardState.IsKeyDown(Keys.A))
                {
                    Move = -1;
                }
                
                if (keyboardState.IsKeyDown(Keys.D))
                {
                    Move = 1;
                }
                
                if (keyboardState.IsKeyDown(Keys.W))
                {
                    Target = 1;
                }
                
                if (keyboardState.IsKeyDown(Keys.S))
                {
                    target = -1;
                }

                // Same split as in scheme 1: Q is jump and Back, and Tab is shoot and Accept.
                jump = isKeyThrust(keyboardState, previousKeyboardState, Keys.Q) ? 1.0f : 0.0f;
                launchRope = isKeyThrust(keyboardState, previousKeyboardState, Keys.E);
                shoot = keyboardState.IsKeyDown(Keys.Tab);

                StepX = isKeyThrust(keyboardState, previousKeyboardState, Keys.A) ? -1 : (isKeyThrust(keyboardState, previousKeyboardState, Keys.D) ? 1 : 0);
                StepY = isKeyThrust(keyboardState, previousKeyboardState, Keys.S) ? -1 : (isKeyThrust(keyboardState, previousKeyboardState, Keys.W) ? 1 : 0);

                Accept = isKeyThrust(keyboardState, previousKeyboardState, Keys.Tab);
                Back = isKeyThrust(keyboardState, previousKeyboardState, Keys.Q);
            }
        }
    }
}
