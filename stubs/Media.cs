// Stand-in for the XNA Game Studio 3.1 framework: music. Songs make no sound; the player keeps
// its state (song, volume, repeat). The media library lists the user's music folder, a folder
// an album and its files the album's songs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public class Song
    {
        private readonly string name;

        internal Song(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }
    }

    /// <summary>A folder of songs names no artist.</summary>
    public class Artist
    {
        public string Name { get { return ""; } }
    }

    public class Album
    {
        private readonly string name;
        private readonly List<Song> songs;
        private readonly Artist artist = new Artist();

        internal Album(string name, List<Song> songs)
        {
            this.name = name;
            this.songs = songs;
        }

        public string Name { get { return name; } }
        public Artist Artist { get { return artist; } }
        public List<Song> Songs { get { return songs; } }
    }

    public class MediaLibrary
    {
        private readonly List<Album> albums = new List<Album>();

        public MediaLibrary()
        {
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            if (music.Length == 0 || !Directory.Exists(music))
            {
                return;
            }
            foreach (string folder in Directory.GetDirectories(music).OrderBy(d => d))
            {
                List<Song> songs = Directory.GetFiles(folder).OrderBy(f => f)
                    .Select(f => new Song(Path.GetFileNameWithoutExtension(f))).ToList();
                if (songs.Count > 0)
                {
                    albums.Add(new Album(Path.GetFileName(folder), songs));
                }
            }
        }

        public List<Album> Albums { get { return albums; } }
    }

    public static class MediaPlayer
    {
        private static float volume = 1;

        public static Song Song { get; private set; }
        public static MediaState State { get; private set; }
        public static bool IsRepeating { get; set; }

        public static float Volume
        {
            get { return volume; }
            set { volume = MathHelper.Clamp(value, 0, 1); }
        }

        public static void Play(Song song)
        {
            if (song == null)
            {
                throw new ArgumentNullException("song");
            }
            Song = song;
            // Nothing here ever finishes a song, so State stays Playing until Stop is called and
            // IsRepeating has no effect. XNA's player turns to Stopped when a song ends while
            // repeating is off.
            State = MediaState.Playing;
        }

        public static void Stop() { State = MediaState.Stopped; }
    }
}
