// Stand-in for the XNA Game Studio 3.1 framework: sound effects. They make no sound; they keep
// their state (playing, volume, looping), and a sound that does not loop ends after its length.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Stopped }

    public class SoundEffect
    {
        private readonly TimeSpan duration;

        internal SoundEffect(TimeSpan duration)
        {
            this.duration = duration;
        }

        public TimeSpan Duration { get { return duration; } }

        /// <summary>
        /// Pitch and pan are ignored, and the call always returns true; XNA applies both to the
        /// sound it plays.
        /// </summary>
        public bool Play(float volume, float pitch, float pan)
        {
            SoundEffectInstance instance = CreateInstance();
            instance.Volume = volume;
            instance.Play();
            return true;
        }

        public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(this); }
    }

    public class SoundEffectInstance
    {
        private readonly SoundEffect soundEffect;
        private readonly Stopwatch played = new Stopwatch();
        private float volume = 1;

        internal SoundEffectInstance(SoundEffect soundEffect) { this.soundEffect = soundEffect; }

        public bool IsLooped { get; set; }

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
                if (played.IsRunning && !IsLooped && played.Elapsed >= soundEffect.Duration)
                {
                    played.Reset();
                }
                return played.IsRunning ? SoundState.Playing : SoundState.Stopped;
            }
        }

        public void Play()
        {
            if (State == SoundState.Stopped)
            {
                played.Restart();
            }
        }

        /// <summary>
        /// The immediate argument is ignored and the sound always stops at once; XNA can let it
        /// finish its release.
        /// </summary>
        public void Stop(bool immediate)
        {
            played.Reset();
        }
    }
}
