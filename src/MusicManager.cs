/*
 * Holds the game's music: a singleton created by loadContent, built-in song sets loaded from
 * content, and the device media library, whose albums continue the set index.
 * playRandomFromCurrentSet picks a random song from the current set, plays it on repeat and
 * records its display name, falling back to the first set on errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Media;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Snakes
{
    public class MusicManager
    {
        public class SongsSet
        {
            public string name;
            public List<Song> songs = new List<Song>();
        }

        float userMusicVolume = 0.5f;

        public float UserMusicVolume
        {
            get { return userMusicVolume; }
            set
            {
                // The value is clamped to 0..1 and the player gets 70 % of it: 0.5 plays at 0.35,
                // and 1.4 is stored as 1.
                userMusicVolume = MathHelper.Clamp(value,0,1);
                MediaPlayer.Volume = userMusicVolume*0.7f;
            }
        }

        static MusicManager instance;
        public static MusicManager Get { get { return instance; } }
        public static List<SongsSet> songsSets = new List<SongsSet>();
        string playedNow = "";
        public string PlayedNow
        {
            get { return playedNow; }
            set { playedNow = value; }
        }

        static void loadSongsSet(String name, int numSongs)
        {
            SongsSet set = new SongsSet();
            set.name = name;
            for(int x=0; x<numSongs; x++){
                // Asset names come from the set name and a 1-based index: "Rock" with 7 songs
                // loads Music/Rock/Rock1 through Music/Rock/Rock7.
                set.songs.Add(SnakesGame.Get.Content.Load<Song>("Music/"+name+"/"+name+(x+1)));
            }
            songsSets.Add(set);
        }
        static MediaLibrary mediaLibrary;
        public static MediaLibrary MediaLibrary { get { return mediaLibrary; } }

        public static void loadContent()
        {
            instance = new MusicManager();
            mediaLibrary = new MediaLibrary();
            loadSongsSet("Rock", 7);
            loadSongsSet("Electronic", 6);
        }

        public int NumSongsSets
        {
            get { return songsSets.Count; }
        }

        /// <summary>
        /// Indexes the built-in sets first, then the media library albums; the setter does not
        /// check the range.
        /// </summary>
        int currentSet = 0;

        public int CurrentSet
        {
            get { return currentSet; }
            set { currentSet = value; }
        }

       
        public void playRandomFromCurrentSet()
        {
            try
            {
                MediaPlayer.IsRepeating = true;
                // The player gets 70 % of the user volume, as in the setter.
                MediaPlayer.Volume = UserMusicVolume * 0.7f;
                if (currentSet < songsSets.Count)
                {
                    int song = SnakesGame.Random.Next(songsSets[currentSet].songs.Count);
                    MediaPlayer.Play(songsSets[currentSet].songs[song]);
                    // Names are 1-based, so the third Rock song shows as "Rock 3"; library songs
                    // leave the name empty.
                    playedNow = songsSets[currentSet].name + " " + (song + 1);
                }
                else
                {
                    try
                    {
                        // With two built-in sets, a current set of 3 selects album 1 of the media
                        // library.
                        int myLibrarySet = currentSet - songsSets.Count;
                        int song = SnakesGame.Random.Next(mediaLibrary.Albums[myLibrarySet].Songs.Count);
                        MediaPlayer.Play(mediaLibrary.Albums[myLibrarySet].Songs[song]);
                        playedNow = "";
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the library branch switches to the first built-in set and
                        // runs the call once more.
                        Trace.WriteLine(ex);
                        currentSet = 0;
                        playRandomFromCurrentSet();
                    }
                }
            }
            catch (Exception ex)
            {
                currentSet = 0; // reset in case of an exception
                Trace.WriteLine(ex);
            }
        }
        public void update(float time)
        {
        }
    }//MusicManager
}
