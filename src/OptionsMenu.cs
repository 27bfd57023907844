/*
 * Runs the options screen as a single instance created by loadContent, with four rows: music set,
 * music volume, sound volume and vibrations. setActive rebuilds the list of album titles from the
 * media library, which extends the built-in music sets. update moves the cursor and applies
 * horizontal input to the selected row at once. draw renders the labels, the current values and a
 * cursor arrow. Back returns to the menu stored in CameFrom and flags an autosave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Snakes
{
    public class OptionsMenu : Menu
    {
        private const int numPositions = 4;

        private static OptionsMenu instance;
        public static OptionsMenu Get { get { return instance; } }

        public static void loadContent()
        {
            instance = new OptionsMenu();
        }

        Vector2 arrowSize = new Vector2(32, 32);

        /// <summary>
        /// Set by the caller before switching to this menu; draw uses it to choose the overlay, and
        /// Back returns to it.
        /// </summary>
        private Menu cameFrom;
        public Menu CameFrom { get { return cameFrom; } set { cameFrom = value; } }

        private int activeItem;

        List<string> albumsTitles = new List<string>();

        public OptionsMenu()
        {
        }
        
        public override void setActive()
        {
            albumsTitles.Clear();

            // Builds "Artist - Album", adding the separator only when both names are nonempty, so
            // a blank artist name leaves just the album name.
            foreach (Album album in MusicManager.MediaLibrary.Albums)
                albumsTitles.Add(album.Artist.Name + (!album.Name.Equals("") && !album.Artist.Name.Equals("") ? " - " : "") + album.Name);
        }

        public override void update(float time)
        {
            base.update(time);

            // YChange is subtracted and positiveMod wraps the result: from row 0, a change of 1
            // gives -1 mod 4 = 3, the last row.
            activeItem = CommonTools.positiveMod(activeItem - MenuControlAccess.YChange, numPositions);

            if (activeItem == 0)
            {
                // Set indices cover the built-in sets first, then one per album. With 2 built-in
                // sets and 3 albums the index wraps over 0 to 4, and set 4 means the third album.
                MusicManager.Get.CurrentSet = CommonTools.positiveMod(MusicManager.Get.CurrentSet + MenuControlAccess.XChange, MusicManager.Get.NumSongsSets + albumsTitles.Count);
                
                // A new random track starts only when horizontal input changed the set this frame.
                if (MenuControlAccess.XChange != 0)
                    MusicManager.Get.playRandomFromCurrentSet();
            }

            if (activeItem == 1 && MenuControlAccess.XChange != 0)
                MusicManager.Get.UserMusicVolume += MenuControlAccess.XChange * 0.1f;

            if (activeItem == 2)
            {
                // Volume moves in steps of 0.1, and each change plays the pistol shot at the new
                // volume.
                SoundManager.Get.UserSoundVolume += MenuControlAccess.XChange * 0.1f;

                if (MenuControlAccess.XChange != 0)
                    Pistol.thisShootSound.Play(SoundManager.Get.UserSoundVolume, 0, 0); 
            }


            // Toggles vibration, then calls setVibration on each controller whose left stick X or
            // d-pad left or right is active at that moment.
            if (activeItem == 3 && MenuControlAccess.XChange != 0)
            {
                Controller.VibrationsEnabled = !Controller.VibrationsEnabled;

                foreach (PlayerIndex playerIndex in Controller.PlayerIndices)
                {
                    GamePadState controllerState = GamePad.GetState(playerIndex);

                    if (controllerState.ThumbSticks.Left.X != 0f || controllerState.DPad.Left == ButtonState.Pressed || controllerState.DPad.Right == ButtonState.Pressed)
                        Controller.setVibration(playerIndex, 1f);
                }
            }

            if (MenuControlAccess.Back)
            {
                SnakesGame.Get.setCurrentMenu(CameFrom);
                Autosaver.SaveNeeded = true;
            }
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            // When this menu was opened from the pause menu, a dark red wash at 0.7 is drawn
            // first, over whatever is already on screen.
            if (CameFrom is PauseMenu)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                RenderTools.drawTexture2D(spriteBatch, greyGradientBG, Vector2.Zero, RenderTools.CurrentViewportSize, new Color(Color.DarkRed, 0.7f));
                spriteBatch.End();
            }

            base.draw(spriteBatch);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Vector2 starting = new Vector2(250f, 480f);
            drawBackground(spriteBatch, starting - new Vector2(30, 17), new Vector2(915, 190), Color.White);

            int i = 0;
            // Rows are 40 px apart starting at (250, 480), and each value is drawn 260 px to the
            // right of its label.
            Vector2 offset = new Vector2(260, 0);
            Vector2 delta = new Vector2(0f, 40f);

            RenderTools.drawText(spriteBatch, "Music:", starting + delta * i, 1.2f, Color.White);
            
            string musicSet = "";
            // Sets 0 and 1 have fixed names, and any other built-in set shows an empty label.
            if (MusicManager.Get.CurrentSet == 0)
                musicSet = "Rock";

            if (MusicManager.Get.CurrentSet == 1)
                musicSet = "Electronic";

            // Any exception while building or drawing the music label is written to trace output,
            // so the remaining rows still draw.
            try
            {
                // An album entry shows as "User: " plus at most 40 characters of its title. Each
                // character missing from the font is replaced with '*', and Replace changes every
                // copy of that character at once.
                if (MusicManager.Get.CurrentSet >= MusicManager.Get.NumSongsSets && MusicManager.Get.CurrentSet - MusicManager.Get.NumSongsSets < albumsTitles.Count)
                {
                    string s = albumsTitles[MusicManager.Get.CurrentSet - MusicManager.Get.NumSongsSets];
                    musicSet = "User: " + s.Substring(0, Math.Min(40, s.Length));

                    for (int j = 0; j < musicSet.Length; j++)
                    {
                        if (!GameUI.MainFont.Characters.Contains(musicSet[j]))
                            musicSet = musicSet.Replace(musicSet[j], '*');
                    }
                }

                RenderTools.drawText(spriteBatch, musicSet, starting + delta * i + offset, 1.2f, Color.White);
            }
            catch (Exception e) { System.Diagnostics.Trace.WriteLine(e); }
 
            i = 1;
            RenderTools.drawText(spriteBatch, "Music volume:", starting + delta * i, 1.2f, Color.White);
            RenderTools.drawText(spriteBatch, Math.Round(MusicManager.Get.UserMusicVolume * 100) + "%", starting + delta * i + offset, 1.2f, Color.White);

            i = 2;
            RenderTools.drawText(spriteBatch, "Sound volume:", starting + delta * i, 1.2f, Color.White);
            RenderTools.drawText(spriteBatch, Math.Round(SoundManager.Get.UserSoundVolume * 100) + "%", starting + delta * i + offset, 1.2f, Color.White);

            i = 3;
            RenderTools.drawText(spriteBatch, "Vibrations:", starting + delta * i, 1.2f, Color.White);
            RenderTools.drawText(spriteBatch, Controller.VibrationsEnabled ? "On" : "Off", starting + delta * i + offset, 1.2f, Color.White);

            // The 32 px arrow is drawn just left of the active row's label.
            RenderTools.drawTexture2D(spriteBatch, arrow, starting + (activeItem * delta) - new Vector2(arrowSize.X, 0), arrowSize, Color.White);
            
            spriteBatch.End();
        }
    }
}
