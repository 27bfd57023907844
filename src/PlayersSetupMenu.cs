/*
 * Hosts the PlayerSetupWindow panels. Each frame it updates every window and gives the first
 * unclaimed window to a newly pressing gamepad or keyboard scheme. It starts custom or survival
 * mode once the required windows are ready, and returns to the main menu when no window holds a
 * controller. loadContent creates the single instance returned by Get. setNumWindows builds the
 * windows and places them side by side when there are two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Snakes
{
	public class PlayersSetupMenu : Menu
	{
		private List<PlayerSetupWindow> windows = new List<PlayerSetupWindow> ();
		internal List<PlayerSetupWindow> Windows {
			get { return windows; }
			set { windows = value; }
		}

		private List<PlayerIndex> playerIndexes = new List<PlayerIndex>();

		public PlayersSetupMenu ()
		{
			playerIndexes.Add (PlayerIndex.One);
			playerIndexes.Add (PlayerIndex.Two);
			playerIndexes.Add (PlayerIndex.Three);
			playerIndexes.Add (PlayerIndex.Four);
		}

		/// <summary>
		/// Discards any earlier windows and their loadouts. Counts other than two leave every
		/// Position at zero.
		/// </summary>
		public void setNumWindows (int numWindows)
		{
			windows.Clear ();

			for (int i = 0; i < numWindows; ++i) {
				PlayerSetupWindow window = new PlayerSetupWindow ();
				windows.Add (window);
			}

			if (numWindows == 2) {
				windows[0].Position = new Vector2 (90f, 0f) + new Vector2(0, 145f);
                // The second window starts 20 px left of mid-screen; both sit 145 px down.
                windows[1].Position = new Vector2(0.5f, 0) * RenderTools.CurrentViewportSize + new Vector2(-20, 0) + new Vector2(0, 145f);
			}
		}

        public static PlayersSetupMenu Get { get { return instance; } }
        private static PlayersSetupMenu instance;
        private bool isSurvivalMode;
        public bool IsSurvivalMode { get { return isSurvivalMode; } set { isSurvivalMode = value; }
        }

		public override void update (float time)
		{
			base.update (time);

			// Windows update before joining, so a newly claimed window first reads input next
			// frame.
			foreach (PlayerSetupWindow window in windows)
				window.update (time);

            int freeIndex;
			// freeIndex ends at the first window without a controller, or at Count when all are
			// taken.
			for (freeIndex = 0; freeIndex < Windows.Count; ++freeIndex)
				if (Windows[freeIndex].ActiveController == null)
					break;

			if (freeIndex < Windows.Count) {
				// Only one window can be filled per frame. If two pads hold A together, the one
				// later in playerIndexes ends up with the window.
				foreach (PlayerIndex idx in playerIndexes) {
					// The check is level-triggered, so a held A counts; pads that already own a
					// window are skipped.
					if (GamePad.GetState (idx).Buttons.A == ButtonState.Pressed) {
						bool playerActive = false;

						foreach (PlayerSetupWindow window in Windows) {
							if (window.ActiveController is GamePadController && ((GamePadController)window.ActiveController).PlayerIndex == idx)
								playerActive = true;
						}

						if (!playerActive) {
							Windows [freeIndex].ActiveController = new GamePadController (idx);
						}
					}
				}

				// The keyboard joins only if no pad took the window this frame. Scheme 0 joins
				// with Tab and scheme 1 with Right Control.
				if (Windows[freeIndex].ActiveController == null && !SnakesGame.IsXbox) {
					for (int i = 0; i < 2; ++i) {
						KeyboardState state = Keyboard.GetState ();
						if (state.IsKeyDown (i == 0 ? Keys.Tab : Keys.RightControl)) {
							bool playerActive = false;

							foreach (PlayerSetupWindow window in Windows) {
								if (window.ActiveController is KeyboardController && ((KeyboardController)window.ActiveController).ControlScheme == i)
									playerActive = true;
							}

							if (!playerActive) {
								Windows [freeIndex].ActiveController = new KeyboardController (i);
							}
						}
					}
				}
			}
			
			bool gameWillStart = false;

			if (!isSurvivalMode) {
				// Reads Windows[0] and Windows[1], so at least two windows must exist. Custom mode
				// also needs TotalPlayers to be 2.
				if (CustomMode.Get.TotalPlayers == 2 && Get.Windows[0].IsReady && Get.Windows[1].IsReady) {
					gameWillStart = true;
				}
			} else {
				// The && binds tighter than ||: survival starts when window 0 is ready and window
				// 1 is either unclaimed or ready.
				if (Get.Windows[0].IsReady && Get.Windows[1].ActiveController == null || Get.Windows[0].IsReady && Get.Windows[1].IsReady) {
					gameWillStart = true;
				}
			}

			if (gameWillStart) {
                if (!isSurvivalMode) {
                    SnakesGame.Get.startMode(CustomMode.Get);
                } else {
                    SnakesGame.Get.startMode(SurvivalMode.Get);
                }
			}

            // Runs every frame, so unless a controller is assigned before or during the first
            // update, the menu returns to the main menu at once.
            int activeWindows = 0;
            foreach (PlayerSetupWindow window in windows)
            {
                if (window.ActiveController != null)
                {
                    ++activeWindows;
                }
            }
            if (activeWindows == 0)
            {
                SnakesGame.Get.setCurrentMenu(MainMenu.Get);
            }
		}

        private static Texture2D bigBackground;

        public static void loadContent()
        {
            instance = new PlayersSetupMenu();
            bigBackground = SnakesGame.Get.Content.Load<Texture2D>("ui/menu/gradient");
        }

		public override void draw (SpriteBatch spriteBatch)
		{
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // The gradient is stretched to the viewport in its own batch, before the windows open
            // theirs.
            spriteBatch.Draw(
                bigBackground,
                new Rectangle(0, 0, spriteBatch.GraphicsDevice.Viewport.Width, spriteBatch.GraphicsDevice.Viewport.Height),
                Color.White
                );
            spriteBatch.End();
            foreach (PlayerSetupWindow window in windows)
                window.draw (spriteBatch);
			// The base menu is drawn last, on top of the windows.
			base.draw (spriteBatch);
		}
	}
}
