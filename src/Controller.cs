/*
 * Input abstraction shared by human and computer players. Controller holds one frame of intents:
 * move, jump, aim, shoot, rope, weapon change, menu steps and buttons. Its update clears all of
 * them so that subclasses refill them each frame. GamePadController reads an XNA gamepad and
 * compares each reading with the previous one to turn presses into single-frame events; it also
 * honours a lock that swallows input until A and B are released. Static members keep a per-pad
 * rumble level that decays over time and is pushed to the pads by updateVibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    public class Controller
    {
        protected float jump;
        protected float move;
        /// <summary>
        /// Vertical aim input from -1 to 1, separate from the analog TargetVector.
        /// </summary>
        protected float target;
        protected bool launchRope;
        protected bool shoot;
        protected int changeWeapon;
        protected Vector2 targetVector;
        private int stepX;
        private int stepY;
        public bool accept;
        public bool back;
        private bool locked;
        private bool buy;

        /// <summary>
        /// Pads that updateVibration drives; loadContent fills the list.
        /// </summary>
        private static List<PlayerIndex> playerIndices = new List<PlayerIndex>();
        private static bool vibrationsEnabled = true;
        /// <summary>
        /// Rumble level per PlayerIndex, indexed by its integer value 0 to 3.
        /// </summary>
        private static float[] vibrations = new float[4];

        public float Jump
        {
            get { return jump; }
            set { jump = value; }
        }

        public float Move
        {
            get { return move; }
            set { move = value; }
        }

        public float Target
        {
            get { return target; }
            set { target = value; }
        }

        public bool LaunchRope
        {
            get { return launchRope; }
            set { launchRope = value; }
        }

        public bool Shoot
        {
            get { return shoot; }
            set { shoot = value; }
        }

        public int ChangeWeapon
        {
            get { return changeWeapon; }
            set { changeWeapon = value; }
        }

        public Vector2 TargetVector
        {
            get { return targetVector; }
            set { targetVector = value; }
        }

        public int StepX
        {
            get { return stepX; }
            set { stepX = value; }
        }

        public int StepY
        {
            get { return stepY; }
            set { stepY = value; }
        }

        public bool Accept
        {
            get { return accept; }
            set { accept = value; }
        }

        public bool Back
        {
            get { return back; }
            set { back = value; }
        }

        public bool Locked
        {
            get { return locked; }
            // Setting the lock runs the virtual update once, so this frame's state is cleared at
            // once; for a GamePadController this also polls the pad.
            set
            {
                locked = value;
                update(0);
            }
        }

        public bool Buy
        {
            get { return buy; }
            set { buy = value; }
        }

        public static void loadContent()
        {
            playerIndices.Add(PlayerIndex.One);
            playerIndices.Add(PlayerIndex.Two);
            playerIndices.Add(PlayerIndex.Three);
            playerIndices.Add(PlayerIndex.Four);
        }

        public static List<PlayerIndex> PlayerIndices
        {
            get { return playerIndices; }
            set { playerIndices = value; }
        }

        public virtual void update(float time)
        {
            // Resets every intent to neutral. Subclasses call this first and then set what is
            // active, so anything not set this frame reads as off.
            Accept = Back = Buy = false;
            Move = Jump = Target = 0;
            changeWeapon = 0;
            targetVector = Vector2.Zero;
            LaunchRope = Shoot = false;
            stepX = stepY = 0;
        }

        /// <summary>
        /// Locks the main controller and every gamepad or keyboard controller, leaving other
        /// controllers untouched.
        /// </summary>
        public static void lockAllControllers()
        {
            if (SnakesGame.Get.MainController != null)
            {
                SnakesGame.Get.MainController.Locked = true;
            }
            foreach (Player player in Level.Get.Players)
            {
                if (player.Controller is GamePadController || player.Controller is KeyboardController)
                {
                    player.Controller.Locked = true;
                }
            }
        }

        public static bool VibrationsEnabled
        {
            get { return vibrationsEnabled; }
            set { vibrationsEnabled = value; }
        }

        public static void updateVibration(float time)
        {
            for (int i = 0; i < 4; i++)
            {
                // Each level decays by 2 units per second and is clamped at 0; for example, a
                // level of 0.8 fades out over 0.4 s.
                vibrations[i] -= 2 * time;
                if (vibrations[i] < 0)
                {
                    vibrations[i] = 0;
                }
            }

            foreach (PlayerIndex index in PlayerIndices)
            {
                // With vibration disabled, every pad is sent zero on each call.
                if (VibrationsEnabled)
                {
                    GamePad.SetVibration(index, vibrations[(int)index], vibrations[(int)index]);
                }
                else
                {
                    GamePad.SetVibration(index, 0, 0);
                }
            }
        }

        public static void setVibration(PlayerIndex playerIndex, float vibration)
        {
            // Keeps the strongest request, so a weaker pulse never cuts short a stronger one that
            // is still decaying.
            if (vibrations[(int)playerIndex] < vibration)
            {
                vibrations[(int)playerIndex] = vibration;
            }
        }

        /// <summary>
        /// A plain Controller has no pad to shake, so this does nothing.
        /// </summary>
        public virtual void setVibration(float vibration)
        {
        }
    }

    class GamePadController : Controller
    {        
        private GamePadState previousGamePadState;
        private GamePadState gamePadState;
        
        private PlayerIndex playerIndex;

        public GamePadController(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public override void update(float time)
        {
            base.update(time);
            updateFromGamePad();
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }

        public void updateFromGamePad()
        {
            // The previous state is kept so that presses can be detected as edges: pressed now and
            // not pressed before.
            previousGamePadState = gamePadState;
            gamePadState = GamePad.GetState(playerIndex);

            // While locked, nothing is read. The lock lifts only once A and B are both released,
            // so a held press is not carried over. Clearing the lock calls update again, which
            // re-reads the pad with the lock off.
            if (Locked)
            {
                if (gamePadState.Buttons.A == ButtonState.Released && gamePadState.Buttons.B == ButtonState.Released)
                {
                    Locked = false;
                }
                return;
            }

            //change weapon using the left or right shoulder
            if (gamePadState.Buttons.LeftShoulder == ButtonState.Pressed &&
                previousGamePadState.Buttons.LeftShoulder != ButtonState.Pressed)
            {
                changeWeapon = -1;
            }
            if (gamePadState.Buttons.RightShoulder == ButtonState.Pressed &&
                previousGamePadState.Buttons.RightShoulder != ButtonState.Pressed)
            {
                changeWeapon = 1;
            }

            //move using the dpad on x or the thumb stick
            if (gamePadState.ThumbSticks.Left.X < -0.5f || gamePadState.DPad.Left == ButtonState.Pressed)
            {
                // The stick and the d-pad both drive Move; when left and right are both active,
                // right wins.
                Move = -1;
            }
            if (gamePadState.ThumbSticks.Left.X > 0.5f || gamePadState.DPad.Right == ButtonState.Pressed)
            {
                Move = 1;
            }
            // Vertical aim comes from the left stick, used only past a 0.1 dead zone.
            if (Math.Abs(gamePadState.ThumbSticks.Left.Y) > 0.1f)
            {
                if (Math.Abs(gamePadState.ThumbSticks.Left.X) < 0.3f)
                {
                    // For a mostly vertical stick, aim below 0.8 is fine, Y * 0.25, at most 0.2.
                    // Above 0.8 it ramps from 0.2 to 1; for example, Y = 0.9 gives 0.2 + 0.5 * 0.8
                    // = 0.6.
                    if (Math.Abs(gamePadState.ThumbSticks.Left.Y) < 0.8f)
                    {
                        Target = gamePadState.ThumbSticks.Left.Y * 0.25f;
                    }
                    else
                    {
                        Target = Math.Sign(gamePadState.ThumbSticks.Left.Y) * (0.2f + (Math.Abs(gamePadState.ThumbSticks.Left.Y) - 0.8f) / 0.2f * 0.8f);
                    }
                }
                else
                {
                    // For a diagonal stick the response is cubic, 8 * Y³, clamped to ±1. For
                    // example, Y = 0.4 gives 0.512, and any |Y| of 0.5 or more saturates.
                    Target = Math.Max(-1, Math.Min(1, gamePadState.ThumbSticks.Left.Y * gamePadState.ThumbSticks.Left.Y * gamePadState.ThumbSticks.Left.Y / 0.125f));
                }

            }

            //target up or down using a dpad

            if (gamePadState.DPad.Up == ButtonState.Pressed)
            {
                // The d-pad overrides any stick aim.
                Target = 1;
            }
            if (gamePadState.DPad.Down == ButtonState.Pressed)
            {
                Target = -1;
            }

            //jump using B or left trigger
            jump = (gamePadState.Buttons.B == ButtonState.Pressed && previousGamePadState.Buttons.B != ButtonState.Pressed ||
                gamePadState.Triggers.Left > 0.5f && previousGamePadState.Triggers.Left <= 0.5f) ? 1.0F : 0.0F;

            //use rope using A or stick pressdown
            LaunchRope = (gamePadState.Buttons.LeftStick == ButtonState.Pressed && previousGamePadState.Buttons.LeftStick != ButtonState.Pressed ||
                gamePadState.Buttons.RightStick == ButtonState.Pressed && previousGamePadState.Buttons.RightStick != ButtonState.Pressed ||
                gamePadState.Buttons.A == ButtonState.Pressed && previousGamePadState.Buttons.A != ButtonState.Pressed);

            //shoot using the right trigger or Y
            shoot = gamePadState.Triggers.Right > 0.5f ||
                gamePadState.Buttons.Y == ButtonState.Pressed;

            //aim using the right thumb stick
            targetVector = gamePadState.ThumbSticks.Right;

            // Menu steps fire once when the stick crosses ±0.5, not while it is held; on Y, up
            // gives +1.
            StepX = (gamePadState.ThumbSticks.Left.X < -0.5f && previousGamePadState.ThumbSticks.Left.X >= -0.5f
                ? -1 : (gamePadState.ThumbSticks.Left.X > 0.5f && previousGamePadState.ThumbSticks.Left.X <= 0.5f ? 1 : 0));
            StepY = (gamePadState.ThumbSticks.Left.Y < -0.5f && previousGamePadState.ThumbSticks.Left.Y >= -0.5f
                ? -1 : (gamePadState.ThumbSticks.Left.Y > 0.5f && previousGamePadState.ThumbSticks.Left.Y <= 0.5f ? 1 : 0));

            // The d-pad is used only when the stick produced no step on that axis.
            if (StepX == 0)
                StepX = (gamePadState.DPad.Left == ButtonState.Pressed && previousGamePadState.DPad.Left != ButtonState.Pressed ? -1 : (gamePadState.DPad.Right == ButtonState.Pressed && previousGamePadState.DPad.Right != ButtonState.Pressed ? 1 : 0));
            if (StepY == 0)
                StepY = (gamePadState.DPad.Down == ButtonState.Pressed && previousGamePadState.DPad.Down != ButtonState.Pressed ? -1 : (gamePadState.DPad.Up == ButtonState.Pressed && previousGamePadState.DPad.Up != ButtonState.Pressed ? 1 : 0));


            // A and B double as rope/jump and accept/back; each is true only on the frame of the
            // press.
            Accept = gamePadState.Buttons.A == ButtonState.Pressed && previousGamePadState.Buttons.A != ButtonState.Pressed;
            Back = gamePadState.Buttons.B == ButtonState.Pressed && previousGamePadState.Buttons.B != ButtonState.Pressed;
            Buy = gamePadState.Buttons.X == ButtonState.Pressed && previousGamePadState.Buttons.X != ButtonState.Pressed;
        }
       
        public override void setVibration(float vibration)
        {
            Controller.setVibration(playerIndex, vibration);
        }

        /// <summary>
        /// Polls all four pads directly, ignoring locks and press edges, and is true while any X
        /// button is held.
        /// </summary>
        public static bool anyPlayerPressesX()
        {
            return GamePad.GetState(PlayerIndex.One).Buttons.X == ButtonState.Pressed ||
                GamePad.GetState(PlayerIndex.Two).Buttons.X == ButtonState.Pressed ||
                GamePad.GetState(PlayerIndex.Three).Buttons.X == ButtonState.Pressed ||
                GamePad.GetState(PlayerIndex.Four).Buttons.X == ButtonState.Pressed;
        }
    }
}
