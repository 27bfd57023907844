/*
 * Merges the pads listed in Controller.PlayerIndices and, when not on Xbox, the keyboard into one
 * set of menu signals per frame. update clears every axis and flag, then raises one only on the
 * frame a stick crosses the 0.5 dead zone or a button or key goes from released to pressed. It
 * compares against each device's state saved on the previous call. An A press or Right Control
 * also records its device in AcceptFrom, which createControllerFromAcceptSource turns into a
 * per-player Controller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
	public class AnyController
	{
		#region Properties

		private int xAxis = 0;
		public int XAxis {
			get { return xAxis; }
			set { xAxis = value; }
		}

		private int yAxis = 0;
		public int YAxis {
			get { return yAxis; }
			set { yAxis = value; }
		}

        private bool accept = false;
        public bool Accept {
            get { return accept; }
            set { accept = value; }
        }

		private bool back = false;
		public bool Back {
			get { return back; }
			set { back = value; }
		}

        private bool start;
        public bool Start {
            get { return start; }
            set { start = value; }
        }

		/// <summary>
		/// The pad loop casts its index straight to Source, so Pad1 to Pad4 must keep the values 0
		/// to 3, matching the first four entries of Controller.PlayerIndices.
		/// </summary>
		public enum Source
		{
			Pad1,
			Pad2,
			Pad3,
			Pad4,
			Keyboard
		}

		private Source acceptFrom;
		public Source AcceptFrom {
			get { return acceptFrom; }
			set { acceptFrom = value; }
		}

        /// <summary>
        /// Indexed by loop position, so the loop can read at most four entries of
        /// Controller.PlayerIndices.
        /// </summary>
        private GamePadState[] previousPadStates = new GamePadState[4];
		private KeyboardState previousKeyboardState;

		#endregion

		public AnyController()
		{
		}

		public void update()
		{
			// Clearing first makes every signal last exactly one update call.
			xAxis = yAxis = 0;
            accept = back = start = false;

			// Pads are read in order and the keyboard last, so when several devices fire in one
			// frame the last one's direction wins.
			for(int i = 0; i < Controller.PlayerIndices.Count; ++i) {
				PlayerIndex player = Controller.PlayerIndices [i];
				GamePadState padState = GamePad.GetState (player); 
				GamePadState previousPadState = previousPadStates[i];

				float deadZone = 0.5f;

				// Example: the stick moving from 0.3 to 0.7 sets xAxis to 1 once; holding it at
				// 0.7 next frame leaves xAxis at 0.
				if (padState.ThumbSticks.Left.X > deadZone && previousPadState.ThumbSticks.Left.X <= deadZone)
					xAxis = 1;

				if (padState.ThumbSticks.Left.X < -deadZone && previousPadState.ThumbSticks.Left.X >= -deadZone)
					xAxis = -1;
				
				if (padState.ThumbSticks.Left.Y > deadZone && previousPadState.ThumbSticks.Left.Y <= deadZone)
					yAxis = 1;

				if (padState.ThumbSticks.Left.Y < -deadZone && previousPadState.ThumbSticks.Left.Y >= -deadZone)
					yAxis = -1;

				// D-pad checks follow the stick checks, so the D-pad wins on the same pad.
				if (padState.DPad.Right == ButtonState.Pressed && previousPadState.DPad.Right == ButtonState.Released)
					xAxis = 1;

				if (padState.DPad.Left == ButtonState.Pressed && previousPadState.DPad.Left == ButtonState.Released)
					xAxis = -1;

				if (padState.DPad.Up == ButtonState.Pressed && previousPadState.DPad.Up == ButtonState.Released)
					yAxis = 1;

				if (padState.DPad.Down == ButtonState.Pressed && previousPadState.DPad.Down == ButtonState.Released) {
					yAxis = -1;
				}

				if (padState.Buttons.A == ButtonState.Pressed && previousPadState.Buttons.A == ButtonState.Released) {
					accept = true;
                    acceptFrom = (Source)i;
                }

				if (padState.Buttons.B == ButtonState.Pressed && previousPadState.Buttons.B == ButtonState.Released)
					back = true;

				if (padState.Buttons.Start == ButtonState.Pressed && previousPadState.Buttons.Start == ButtonState.Released)
					start = true;

                // Saved after all checks so the next call compares against this frame.
                previousPadStates[i] = padState;
			}

			KeyboardState keyboardState = Keyboard.GetState ();

			// On Xbox the keyboard is ignored and previousKeyboardState is never updated.
			if (!SnakesGame.IsXbox) {
				if (keyboardState.IsKeyDown (Keys.Right) && !previousKeyboardState.IsKeyDown (Keys.Right))
					xAxis = 1;

				if (keyboardState.IsKeyDown (Keys.Left) && !previousKeyboardState.IsKeyDown (Keys.Left))
					xAxis = -1;

				if (keyboardState.IsKeyDown (Keys.Up) && !previousKeyboardState.IsKeyDown (Keys.Up))
					yAxis = 1;

				if (keyboardState.IsKeyDown (Keys.Down) && !previousKeyboardState.IsKeyDown (Keys.Down))
					yAxis = -1;

				if (keyboardState.IsKeyDown (Keys.RightControl) && !previousKeyboardState.IsKeyDown (Keys.RightControl)) {
					accept = true;
					acceptFrom = Source.Keyboard;
				}

				if (keyboardState.IsKeyDown (Keys.RightShift) && !previousKeyboardState.IsKeyDown (Keys.RightShift))
					back = true;

				if (keyboardState.IsKeyDown (Keys.Escape) && !previousKeyboardState.IsKeyDown (Keys.Escape))
					start = true;

				previousKeyboardState = keyboardState;
			}
		}

		/// <summary>
		/// acceptFrom starts at Pad1, so calling this before any Accept gives pad one's controller.
		/// Keyboard maps to scheme 1, the scheme PlayersSetupMenu joins with Right Control.
		/// </summary>
		public Controller createControllerFromAcceptSource ()
		{
			switch (acceptFrom) {
			case Source.Keyboard:
				return new KeyboardController (1);
			case Source.Pad1:
				return new GamePadController (PlayerIndex.One);
			case Source.Pad2:
				return new GamePadController (PlayerIndex.Two);
			case Source.Pad3:
				return new GamePadController (PlayerIndex.Three);
			case Source.Pad4:
				return new GamePadController (PlayerIndex.Four);
			default:
				return null;
			}
		}
	}
}
