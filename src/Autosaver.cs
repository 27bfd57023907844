/*
 * Persists story progress and audio and vibration settings as one line of eleven space-separated
 * integers in a per-gamer file inside the game's storage container. chooseDevice must run first:
 * its asynchronous callback stores the chosen StorageDevice and then calls loadGame, which creates
 * a default file if none exists and parses the line back into StoryMode, MusicManager,
 * SoundManager and Controller. saveGame writes the same fields in the same order. Exceptions,
 * including those from a device that was never chosen, are traced rather than thrown.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.Diagnostics;
using System.IO;

namespace Snakes
{
    static class Autosaver
    {
        const string applicationName = "DuelTheArtOfCombat";
        /// <summary>
        /// Appended to the main player's Gamertag, so each signed-in profile gets its own file in
        /// the container.
        /// </summary>
        const string savegameName   = ".duelsavegame.sav";
        static StorageDevice storageDevice = null;
        /// <summary>
        /// This is cleared only once saveGame has written the file, so a save that fails is
        /// tried again.
        /// </summary>
        static bool saveNeeded = false;

        /// <summary>
        /// The device is stored before loadGame is called, because loadGame opens its container
        /// through storageDevice; anything thrown is traced, so nothing escapes the callback.
        /// </summary>
        static void deviceSelectorCallback(IAsyncResult result)
        {
            try
            {
                if (result != null && result.IsCompleted)
                {
                    storageDevice = Guide.EndShowStorageDeviceSelector(result);
                    loadGame();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
        }

        public static bool SaveNeeded
        {
            get { return saveNeeded; }
            set { saveNeeded = value; }
        }
        /// <summary>
        /// Asynchronously prompts the user to choose a storage device.
        /// </summary>
        public static void chooseDevice()
        {
            try
            {
                // Returns at once; storageDevice stays null until the callback runs, so a load or
                // save attempted before then fails inside its try block and is only traced.
                Guide.BeginShowStorageDeviceSelector(
                    SnakesGame.Get.MainPlayerIndex, deviceSelectorCallback, null);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
        }

        /// <summary>
        /// Takes one integer token off the front of aString and shortens it through ref: leading
        /// spaces are skipped, and the token ends at the next space, which is dropped too. "  6 1"
        /// returns 6 and leaves "1"; an empty token makes int.Parse throw.
        /// </summary>
        static int readInt(ref string aString)
        {
            while (aString.Length > 0 && aString[0] == ' ')
            {
                aString = aString.Substring(1);
            }
            int spaceIndex = aString.IndexOf(' ');
            if (spaceIndex < 0)
            {
                spaceIndex = aString.Length;
            }
            string aNumber = aString.Substring(0, spaceIndex);
            // With no space left, the whole rest was the token, so the remainder becomes empty
            // rather than being read past its end.
            aString = spaceIndex < aString.Length ? aString.Substring(spaceIndex + 1) : "";
            return int.Parse(aNumber);
        }

        /// <summary>
        /// Loads the savegame from the previous session.
        /// </summary>
        public static void loadGame() // IO
        {
            // Kept outside the try so finally can dispose it; if OpenContainer throws, it stays
            // null and the inner catch traces the failed Dispose.
            StorageContainer container = null;

            try
            {
                // First, open the player's storage device.
                container = storageDevice.OpenContainer(applicationName);

                // Determine the save game file path.
                string gamerpath = Path.Combine(container.Path, Gamer.SignedInGamers[SnakesGame.Get.MainPlayerIndex].Gamertag + savegameName);

                // A missing file gets defaults: difficulty 0, one unlocked level, five empty perk
                // slots, music set 0, both volumes 6 (0.6) and vibrations on. saveGame only writes
                // to an existing file, so it relies on this step.
                if (!File.Exists(gamerpath))
                {
                    FileStream fs = File.Create(gamerpath);
                    fs.Close();
                    TextWriter tw = new StreamWriter(gamerpath);
                    string str = @"0 1 -1 -1 -1 -1 -1 0 6 6 1";
                    tw.WriteLine(str);
                    tw.Close();
                }


                // All eleven values are parsed before any setting is applied, so a short or
                // malformed line throws with nothing changed except possibly HasStarted.
                TextReader tr = new StreamReader(gamerpath);
                string line = tr.ReadLine();
                tr.Close();
                int difficulty = readInt(ref line);
                int unlockedLevels = readInt(ref line);
                // More than one unlocked level marks the story as played, so StoryMode.setupMenu
                // opens NewGameMenu instead of the difficulty choice.
                if (unlockedLevels > 1)
                {
                    StoryMode.Get.HasStarted = true;
                }
                int perk1 = readInt(ref line);
                int perk2 = readInt(ref line);
                int perk3 = readInt(ref line);
                int perk4 = readInt(ref line);
                int perk5 = readInt(ref line);
                int musicSet = readInt(ref line);
                int musicVol = readInt(ref line);
                int soundVol = readInt(ref line);
                int vibrations = readInt(ref line);

                StoryMode.Get.Difficulty = (StoryMode.DifficultyLevel)difficulty;
                StoryMode.Get.UnlockedLevels = unlockedLevels;
                // Slots holding -1 are empty: "3 -1 5 -1 -1" yields perks 3 and 5, in that order.
                StoryMode.Get.PlayerPerks.Clear();
                if (perk1 != -1)
                {
                    StoryMode.Get.PlayerPerks.Add((Player.Perk)perk1);
                }
                if (perk2 != -1)
                {
                    StoryMode.Get.PlayerPerks.Add((Player.Perk)perk2);
                }
                if (perk3 != -1)
                {
                    StoryMode.Get.PlayerPerks.Add((Player.Perk)perk3);
                }
                if (perk4 != -1)
                {
                    StoryMode.Get.PlayerPerks.Add((Player.Perk)perk4);
                }
                if (perk5 != -1)
                {
                    StoryMode.Get.PlayerPerks.Add((Player.Perk)perk5);
                }

                // Music restarts only when the stored set differs from the one already playing.
                if (MusicManager.Get.CurrentSet != musicSet)
                {
                    MusicManager.Get.CurrentSet = musicSet;
                    MusicManager.Get.playRandomFromCurrentSet();
                }

                // Volumes are stored in tenths: a stored 6 becomes 0.6.
                MusicManager.Get.UserMusicVolume =  musicVol / 10f;
                SoundManager.Get.UserSoundVolume = soundVol / 10f;

                Controller.VibrationsEnabled = vibrations == 1;

            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
            finally
            {
                // Dispose the container, to commit changes.
                try
                {
                    container.Dispose();
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(exc);
                }
            }
        }

        /// <summary>
        /// Saves the game into a savegame file.
        /// </summary>
        public static void saveGame() // IO
        {
            StorageContainer container = null;

            try
            {
                // First, open the player's storage device.
                container = storageDevice.OpenContainer(applicationName);

                // Determine the save game file path.
                string path = Path.Combine(container.Path, Gamer.SignedInGamers[SnakesGame.Get.MainPlayerIndex].Gamertag + savegameName);

                // StreamWriter truncates the existing file, so the line built below replaces the
                // previous save.
                if (File.Exists(path))
                {
                    TextWriter tw = new StreamWriter(path);

                    string str = "";

                    str += (int)(StoryMode.Get.Difficulty) + " ";
                    str += StoryMode.Get.UnlockedLevels +" ";

                    // Five perk slots are always written, padded with -1; perks past the fifth are
                    // not saved.
                    for (int i = 0; i < 5; i++)
                    {
                        if (StoryMode.Get.PlayerPerks.Count > i)
                        {
                            str += (int)(StoryMode.Get.PlayerPerks[i]) + " ";

                        }
                        else
                        {
                            str += (-1) + " ";
                        }
                    }
                    str += MusicManager.Get.CurrentSet + " ";
                    // Rounded to tenths to match loadGame's division: 0.64 is saved as 6 and
                    // reloads as 0.6.
                    str += ((int)(Math.Round(MusicManager.Get.UserMusicVolume * 10))) + " ";
                    str += ((int)(Math.Round(SoundManager.Get.UserSoundVolume * 10))) + " ";
                    str += (Controller.VibrationsEnabled ? 1 : 0) + " ";
                    tw.WriteLine(str);
                    tw.Close();
                }

                // Cleared only once the save went through, so a failed one is tried again.
                SaveNeeded = false;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
            finally
            {
                // Dispose the container, to commit changes.
                try
                {
                    container.Dispose();
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(exc);
                }
            }
        }
    }
}
