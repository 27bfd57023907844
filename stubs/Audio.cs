// Stand-in for the XNA Game Studio 3.1 framework: sound effects. They make no sound; they keep
// their state (playing, volume, looping), and a sound that does not loop ends after its length.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect : IDisposable
    {
        private readonly string name;
        private readonly TimeSpan duration;

        internal SoundEffect(string name, TimeSpan duration)
        {
            this.name = name;
            this.duration = duration;
        }

        public string Name { get { return name; } }
        public TimeSpan Duration { get { return duration; } }

        public bool Play(float volume, float pitch, float pan)
        {
            SoundEffectInstance instance = CreateInstance();
            instance.Volume = volume;
            instance.Pitch = pitch;
            instance.Pan = pan;
            instance.Play();
            return true;
        }

        public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(this); }

        public void Dispose() { }
    }

    public class SoundEffectInstance : IDisposable
    {
        private readonly SoundEffect soundEffect;
        private readonly Stopwatch played = new Stopwatch();
        private bool playing;
        private float volume = 1;

        internal SoundEffectInstance(SoundEffect soundEffect) { this.soundEffect = soundEffect; }

        public bool IsLooped { get; set; }
        public float Pitch { get; set; }
        public float Pan { get; set; }

        public float Volume
        {
            get { return volume; }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Volume must be between 0 and 1.");
                }
                volume = value;
            }
        }

        public SoundState State
        {
            get
            {
                if (playing && !IsLooped && played.Elapsed >= soundEffect.Duration)
                {
                    playing = false;
                    played.Reset();
                }
                return playing ? (played.IsRunning ? SoundState.Playing : SoundState.Paused) : SoundState.Stopped;
            }
        }

        public void Play()
        {
            if (State == SoundState.Stopped)
            {
                played.Reset();
            }
            playing = true;
            played.Start();
        }

        public void Pause() { played.Stop(); }
        public void Resume() { Play(); }
        public void Stop() { Stop(true); }

        public void Stop(bool immediate)
        {
            playing = false;
            played.Reset();
        }

        public void Dispose() { Stop(); }
    }
}
