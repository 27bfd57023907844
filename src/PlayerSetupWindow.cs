/*
 * Holds one player's loadout panel for the local multiplayer setup: a colour hue, three primary
 * weapons, two secondary weapons, one melee weapon and two perks. The constructor rolls a random
 * loadout and lays out nine cursor stops. update runs only while a Controller is attached: it
 * moves the cursor, cycles the focused value and recomputes whether the loadout may be marked
 * ready. Accept sets IsReady, and Back either cancels ready or releases the controller. draw reads
 * the cursor, canStart and showBuyFullGame state left by the last update. The static textures must
 * be loaded through loadContent before draw.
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
	// The menu for setting up match for local multiplayer game
	class PlayerSetupWindow
	{
		#region Inner Properties

	    private Vector2 position;
		public Vector2 Position {
			get { return position; }
			set { position = value; }
		}

	    private Vector2 size = new Vector2(500f, 327f);
		public Vector2 Size {
			get { return size; }
			set { size = value; }
		}

        /// <summary>
        /// Horizontal offset added to every cursor stop and drawn element.
        /// </summary>
        private float left = 35;

		/// <summary>
		/// Indexed by activeItem: 0 is the hue, 1 to 3 the primary rows, 4 and 5 the secondary
		/// rows, 6 melee, and 7 and 8 the perks.
		/// </summary>
		private List<Vector2> arrowPositions = new List<Vector2> ();

		private Vector2 arrowSize = new Vector2(32f, 32f);

		private static Texture2D hueBar;
		private static Texture2D colorSelector;
		private static Texture2D join;
		private static Texture2D tick;
		private static Texture2D ready;

		private int activeItem;

		/// <summary>
		/// Kept in 0 to 1; draw scales it by 359 to get the HSV hue.
		/// </summary>
		private float currentHue;
		public float CurrentHue {
			get { return currentHue; }
			set { currentHue = value; }
		}

		/// <summary>
		/// Entries are weapon ids, and each array length fixes its number of rows.
		/// </summary>
		private int[] primaryWeapons = new int[3];
		private int[] secondaryWeapons = new int[2];
        private int[] meleeWeapons = new int[1];
		private Player.Perk[] perks = new Player.Perk[2];
		public Player.Perk[] Perks {
			get { return perks; }
			set { perks = value; }
		}

		public int[] PrimaryWeapons {
			get { return primaryWeapons; }
		}

		public int[] SecondaryWeapons {
			get { return secondaryWeapons; }
		}

        public int[] MeleeWeapons
        {
            get { return meleeWeapons; }
        }

		private Controller activeController;
		public Controller ActiveController {
			get { return activeController; }
			set { activeController = value;
				// Resetting the timer lets update ignore, for 0.1 s, the Accept press that claimed
				// the window.
				controllerConnectedTime = 0f;
			}
		}

		private float controllerConnectedTime;

		private bool isReady;
		public bool IsReady {
			get { return isReady; }
			set { isReady = value; }
		}

		#endregion

        private bool showBuyFullGame;

        private bool isStoryMode;
        public bool IsStoryMode
        {
            get { return isStoryMode; }
            set
            {
                isStoryMode = value;
            }
        }

		private bool canStart;

		#region Functions

		public PlayerSetupWindow ()
		{
			currentHue = SnakesGame.Random.randomFloat ();
			randomizeWeapons ();

			perks [0] = (Player.Perk)SnakesGame.Random.Next ((int)Player.Perk.NumEnabledPerks);
			// The reroll ends only when perk 1 differs from perk 0, so at least two enabled perks
			// are needed.
			do {
				perks [1] = (Player.Perk)SnakesGame.Random.Next ((int)Player.Perk.NumEnabledPerks);
			} while(perks [0] == perks [1]);

			// Added in the activeItem order; the perk stops sit in a second column at left + 270.
			arrowPositions.Add (new Vector2 (left + 30f, 52.5f));
			arrowPositions.Add (new Vector2 (left + 10f, 122.5f));
			arrowPositions.Add (new Vector2 (left + 10f, 147.5f));
            arrowPositions.Add(new Vector2(left + 10f, 172.5f));
			arrowPositions.Add (new Vector2 (left + 10f, 227.5f));
			arrowPositions.Add (new Vector2 (left + 10f, 252.5f));
            arrowPositions.Add(new Vector2(left + 10f, 307.5f));

			arrowPositions.Add (new Vector2 (left + 270, 122.5f));
			arrowPositions.Add (new Vector2 (left + 270, 147.5f));
		}

		/// <summary>
		/// Rejection sampling: each slot is redrawn until it is unlocked and, for primary and
		/// secondary slots, differs from earlier slots. Each pool therefore needs enough distinct
		/// unlocked ids. The constructor calls this while isStoryMode is still false, so story
		/// pools and the cursor shift apply only on a later call.
		/// </summary>
		public void randomizeWeapons ()
		{
			for (int i = 0; i < primaryWeapons.Length; ++i) {
				var primaries = Weapon.getWeaponsByType (Weapon.Type.Primary, isStoryMode);
				do {
					primaryWeapons [i] = primaries [SnakesGame.Random.Next (primaries.Count)].id;
				} while(isWeaponDuplicated(primaryWeapons, i) || !isWeaponUnlocked(primaryWeapons[i]));
			}

			for (int i = 0; i < secondaryWeapons.Length; ++i) {
				var secondaries = Weapon.getWeaponsByType (Weapon.Type.Secondary, isStoryMode);
				do {
					secondaryWeapons [i] = secondaries [SnakesGame.Random.Next (secondaries.Count)].id;
				} while(isWeaponDuplicated(secondaryWeapons, i) || !isWeaponUnlocked(secondaryWeapons[i]));
			}

			for (int i = 0; i < meleeWeapons.Length; ++i) {
				var melees = Weapon.getWeaponsByType (Weapon.Type.Melee, isStoryMode);
				// A single melee slot needs no duplicate check.
				do {
                    meleeWeapons[i] = melees[SnakesGame.Random.Next(melees.Count)].id;
				} while(!isWeaponUnlocked(meleeWeapons[i]));
			}

            if(isStoryMode)
            {
                // Story mode hides the hue row, so the cursor starts on the first weapon row.
                activeItem = 1;
            }
        }

        public void readPerksFromStoryMode()
        {
            // The story list may not hold two perks; draw loops over the actual length. In story
            // mode the cursor never reaches the perk rows 7 and 8.
            perks = StoryMode.Get.PlayerPerks.ToArray();
        }

		#region C(R)UD

		public static void loadContent ()
		{
			hueBar = SnakesGame.Get.Content.Load<Texture2D> ("UI/hue_bar");
			colorSelector = SnakesGame.Get.Content.Load<Texture2D> ("UI/color_selector");
			join = SnakesGame.Get.Content.Load<Texture2D> ("UI/join");
			tick = SnakesGame.Get.Content.Load<Texture2D> ("UI/tick");
			ready = SnakesGame.Get.Content.Load<Texture2D> ("UI/ready");
		}

        /// <summary>
        /// Outside the full game, only the ids from the level-1 unlock list count.
        /// </summary>
        bool isWeaponUnlocked(int weaponID)
        {
            if (SnakesGame.Get.IsFullGameUnlocked)
                return true;
            else
            {
                List<int> unlockedWeapons = Weapon.getUnlockedWeaponsForLevel(1);
                return unlockedWeapons.Contains(weaponID);
            }
        }

		/// <summary>
		/// Per-frame input for a claimed window: move the cursor, change the focused value (both
		/// only while not ready), then recompute whether the loadout can be marked ready.
		/// </summary>
		public void update (float time)
		{
			if (ActiveController != null) {
				controllerConnectedTime += time;

				ActiveController.update (time);

				// A ready window keeps its cursor and loadout until Back cancels ready.
				if (!IsReady) {
	                if (isStoryMode) {
	                    // In story mode the cursor cycles through rows 1 to 6 only. Example: at
	                    // row 1 with StepY 1, positiveMod(-1, 6) gives 5, plus 1 moves the cursor
	                    // to row 6.
	                    activeItem = CommonTools.positiveMod(activeItem - 1 - ActiveController.StepY, 6) + 1;
	                } else {
	                    // A positive StepY moves to a lower index and wraps. Example: row 0 with
	                    // StepY 1 moves to row 8.
	                    activeItem = CommonTools.positiveMod(activeItem - ActiveController.StepY, arrowPositions.Count);
	                }

					if (activeItem == 0) {
						// The hue slides continuously by Move times the frame time and stops at
						// the ends instead of wrapping.
						currentHue = MathHelper.Clamp (currentHue + ActiveController.Move * time, 0f, 1f);
					}

					if (activeItem >= 1 && activeItem <= 6) {
						// Rows 1-3 give Primary, 4-5 Secondary and 6 Melee.
						Weapon.Type type = activeItem < 4 ? Weapon.Type.Primary : activeItem < 6 ? Weapon.Type.Secondary : Weapon.Type.Melee;
						int[] weapons = type == Weapon.Type.Primary ? primaryWeapons :
							type == Weapon.Type.Secondary ? secondaryWeapons : meleeWeapons;
						// Example: activeItem 5 picks secondary slot 1.
						int pos = type == Weapon.Type.Primary ? activeItem - 1 :
							type == Weapon.Type.Secondary ? activeItem - 4 : activeItem - 6;
						// Cycling may create a duplicate; it is not prevented here but blocks
						// readiness below.
						weapons [pos] = Weapon.nextWeapon (weapons [pos], ActiveController.StepX, isStoryMode);
					}

					if (activeItem >= 7 && activeItem <= 8) {
						perks [activeItem - 7] = (Player.Perk)CommonTools.positiveMod ((int)perks [activeItem - 7] + ActiveController.StepX, (int)Player.Perk.NumEnabledPerks);
					}
				}

				canStart = true;

				// Melee is skipped because it has only one slot.
				bool duplication = false;
				for (int i = 0; i < primaryWeapons.Length; ++i) {
					duplication |= isWeaponDuplicated (primaryWeapons, i);
				}

				for (int i = 0; i < secondaryWeapons.Length; ++i) {
					duplication |= isWeaponDuplicated (secondaryWeapons, i);
				}

				if (perks.Length > 1)
					duplication |= (perks [0] == perks [1]);

				// If we're running as trial, Start only if player selected only unlocked weapons
				bool hasLockedWeapons = false;
				// With the full game unlocked, isWeaponUnlocked accepts every id.
				if (Guide.IsTrialMode) {
					foreach (int weaponId in primaryWeapons) {
						if (!isWeaponUnlocked (weaponId))
							hasLockedWeapons = true;
					}
					foreach (int weaponId in secondaryWeapons) {
						if (!isWeaponUnlocked (weaponId))
							hasLockedWeapons = true;
					}
                    foreach (int weaponId in meleeWeapons)
                    {
                        if (!isWeaponUnlocked(weaponId))
                            hasLockedWeapons = true;
                    }
				}

                showBuyFullGame = hasLockedWeapons && !SnakesGame.Get.IsFullGameUnlocked;

                if (showBuyFullGame && ActiveController.Buy)
                {
                    try
                    {
                        MessageMenu.Get.CameFrom = SnakesGame.Get.CurrentMenu;
                        // A keyboard-driven window makes this cast throw; the catch writes the
                        // exception to the trace and the frame continues.
                        SnakesGame.Get.buy(((GamePadController)ActiveController).PlayerIndex);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex);
                    }
                }
				
				canStart = !(duplication || hasLockedWeapons);

				// The 0.1 s guard keeps the A press that joined the window from also marking it
				// ready.
				if (canStart && ActiveController.Accept && controllerConnectedTime > 0.1f) {
					IsReady = true;
				}

				// The first Back cancels ready, and a second Back frees the window. Story mode
				// ignores Back.
				if (ActiveController.Back && !isStoryMode) {
					if (IsReady) {
						IsReady = false;
					} else {
						ActiveController = null;
					}
				}
			}
		}

		/// <summary>
		/// Compares only with earlier slots, so the first copy of a weapon passes and only later
		/// copies count as duplicates.
		/// </summary>
		private bool isWeaponDuplicated (int[] weapons, int pos)
		{
			for (int i = 0; i < pos; ++i)
				if (weapons [i] == weapons [pos])
					return true;
			return false;
		}

		private void drawWeapons (SpriteBatch spriteBatch, int[] weaponsArray,
                                  string caption, Vector2 basePosition, float fontSize)
		{
			RenderTools.drawText (
				spriteBatch,
				caption,
				basePosition,
                fontSize,
				Color.White);

			// Rows sit 25 px apart, starting 25 px below the caption. The duplicate gray takes
			// precedence over the trial-locked colour.
			List<int> unlockedWeapons = Weapon.getUnlockedWeaponsForLevel (1);

			for (int i = 0; i < weaponsArray.Length; ++i) {
				int weaponId = weaponsArray [i];
				bool isTrialLocked = false;

				if (Guide.IsTrialMode && !unlockedWeapons.Contains (weaponId))
					isTrialLocked = true;

				Color trialLockedColor = new Color (103, 171, 202);

                RenderTools.drawText(
                    spriteBatch,
                    Weapon.getDescriptionById(weaponId).name,
                    basePosition + new Vector2(10, 25 + i * 25), fontSize,
                    isWeaponDuplicated(weaponsArray, i) ? Color.Gray : isTrialLocked ? trialLockedColor : Color.White);
			}
		}

		public void draw (SpriteBatch spriteBatch)
		{
            // Each window opens and closes its own sprite batch.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            float fontSize = 1f;

            if (ActiveController != null) {
				if (!isReady) {
					// Drawn before the story-mode shift, so the background does not move.
					Menu.drawBackground (spriteBatch, new Vector2(left, 35) + Position, size,
						new Color (Color.White, 1f));

                    if (isStoryMode)
                    {
                        // Shifts the window up 20 px for the contents and is undone further down.
                        // These two steps must stay paired, or Position drifts 20 px every frame.
                        Position -= new Vector2(0, 20);
                    }

					RenderTools.drawTexture2D (spriteBatch, Menu.arrow,
						arrowPositions[activeItem] + Position, arrowSize,
						Color.White);

                    if (!isStoryMode)
                    {
                        RenderTools.drawText(spriteBatch, "Color:",
                                             new Vector2(left + 65, 55) + Position, fontSize,
                                             Color.White);
                    }

					Vector2 baseHueBarPosition = new Vector2 (left + 155f, 55f) + Position;
					Vector2 hueBarSize = new Vector2 (left + 145f, 30f);

                    if (!isStoryMode)
                    {
                        RenderTools.drawTexture2D(spriteBatch, hueBar, baseHueBarPosition - new Vector2(1), hueBarSize + new Vector2(2), Color.Black);
                        RenderTools.drawTexture2D(spriteBatch, hueBar, baseHueBarPosition, hueBarSize,
                                                  Color.White);
                    }
					Vector2 selectorSize = new Vector2 (12f, 40f);
					// Centres the 12 px selector on the hue point and vertically on the bar: (30 -
					// 40) / 2 = -5.
					Vector2 baseSelectorPosition = baseHueBarPosition + new Vector2 (-selectorSize.X / 2f, (hueBarSize.Y - selectorSize.Y) / 2f);
					Color selectorColor = new Color (CommonTools.HSVtoRGB (currentHue * 359, 1, 1));

                    if (!isStoryMode)
                    {
                        // Example: hue 0.5 on a 180 px bar puts the selector 90 px right of the
                        // bar start.
                        RenderTools.drawTexture2D(spriteBatch, colorSelector,
                                                  baseSelectorPosition + new Vector2(hueBarSize.X * currentHue, 0), selectorSize, selectorColor);
                    }

                    drawWeapons(spriteBatch, primaryWeapons, "Primary weapons:", new Vector2(left + 35f, 100f) + Position, fontSize);
                    drawWeapons(spriteBatch, secondaryWeapons, "Secondary weapons:", new Vector2(left + 35f, 205f) + Position, fontSize);
                    drawWeapons(spriteBatch, meleeWeapons, "Melee weapons:", new Vector2(left + 35f, 285f) + Position, fontSize);

					RenderTools.drawText (spriteBatch, "Perks:", new Vector2 (left + 295f, 100f) + Position, fontSize, Color.White);

					for (int i = 0; i < perks.Length; ++i) {
						Player.Perk perk = perks [i];

						RenderTools.drawText (
							spriteBatch,
							Player.getPerkName (perk),
                            new Vector2(left + 305, 125 + i * 25) + Position,
                            fontSize,
							(i == 1 && perks [0] == perks [1]) ? Color.Gray : Color.White);
					}

					// The buy prompt needs locked weapons, which also make canStart false, so it
					// never overlaps the Ready prompt drawn at the same spot.
					if (showBuyFullGame) {
                        RenderTools.drawTexture2D(spriteBatch, Menu.xButton, new Vector2(left + 335, 280) + Position, new Vector2(55f, 55f), Color.White);
                        RenderTools.drawText(spriteBatch, "Buy\nfull\ngame", new Vector2(left + 391, 273) + Position, fontSize, Color.LightBlue);
					}

                    if (canStart) {
                        RenderTools.drawTexture2D(spriteBatch, Menu.aButton, new Vector2(left + 335, 280) + Position, new Vector2(55f, 55f), Color.White);
                        RenderTools.drawText(spriteBatch,
                                             "Ready",
                                             new Vector2(left + 391, 295) + Position,
                                             fontSize, Color.LightGreen);
                    }

                    if (isStoryMode)
                    {
                        Position += new Vector2(0, 20);
                    }
				} else {
					// A ready window shows only the tick and the ready image.
					RenderTools.drawTexture2D (spriteBatch, tick, 
						new Vector2 (left + 135, 110) + Position, new Vector2 (100f, 100f),
						Color.White);

                    RenderTools.drawTexture2D(spriteBatch, ready,
						new Vector2 (left + 122, 190) + Position, new Vector2 (128f, 64f),
						Color.White);
				}
			} else {
                // A window without a controller shows the join prompt.
                RenderTools.drawTexture2D(spriteBatch, Menu.aButton, new Vector2(left + 135, 110) + Position, new Vector2(100f, 100f),
					Color.White);
                RenderTools.drawTexture2D(spriteBatch, join, new Vector2(left + 122, 190) + Position, new Vector2(128f, 64f),
					Color.White);
			}

            spriteBatch.End();
		}

		#endregion

		#endregion
	}
}
