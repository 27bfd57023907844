using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Snakes
{
    /// <summary>
    /// Class that manages playing sounds.
    /// </summary>
    public class SoundManager
    {
        private static SoundManager instance;

        private float userSoundVolume = 0.6f;

        /// <summary>
        /// Volume of SFX set up in menu.
        /// </summary>
        public float UserSoundVolume
        {
            get { return userSoundVolume; }
            // Clamped to 0–1; GameVolume is not clamped.
            set { userSoundVolume = MathHelper.Clamp(value, 0, 1); }
        }

        private float gameSoundVolume = 1f;

        /// <summary>
        /// Set up in game volume of SFX.
        /// </summary>
        public float GameVolume
        {
            get { return gameSoundVolume; }
            set { gameSoundVolume = value; }
        }

        /// <summary>
        /// Instance of this class.
        /// </summary>
        public static SoundManager Get
        {
            get { return instance; }
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
            instance = new SoundManager();
        }

        /// <summary>
        /// Reused buffer for the keys; it only grows, so update does not allocate every frame.
        /// </summary>
        private SoundEffectInstance[] playedInstancesKeys = new SoundEffectInstance[1];

        private Dictionary<SoundEffectInstance, bool> playedInstances = new Dictionary<SoundEffectInstance, bool>();

        /// <summary>
        /// Update game with passed time.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public void update(float time)
        {
            //stopping unused sounds

            if (playedInstances.Keys.Count > playedInstancesKeys.Length)
            {
                playedInstancesKeys = new SoundEffectInstance[playedInstances.Keys.Count];
            }
            for(int i=0; i<playedInstancesKeys.Length; i++)
            {
                // The buffer can be longer than the key count, so stale entries are nulled and
                // skipped.
                playedInstancesKeys[i] = null;
            }
            // Keys are copied first because removing from the dictionary while enumerating it
            // throws.
            playedInstances.Keys.CopyTo(playedInstancesKeys, 0);
            foreach (SoundEffectInstance ins in playedInstancesKeys)
            {
                if (ins != null && playedInstances[ins] == false)
                {
                    ins.Stop(true);
                    playedInstances.Remove(ins);
                }
            }

            for(int i=0; i<playedInstancesKeys.Length; i++)
            {
                playedInstancesKeys[i] = null;
            }
            // Copied again because the first pass may have removed entries.
            playedInstances.Keys.CopyTo(playedInstancesKeys, 0);
            foreach (SoundEffectInstance ins in playedInstancesKeys)
            {
                if (ins != null)
                {
                    playedInstances[ins] = false;
                }
            }
        }

        private float getGlobalVolume()
        {
            // User and game volume multiply, for example 0.6 × 1 = 0.6.
            return userSoundVolume * gameSoundVolume;
        }

        /// <summary>
        /// Play single sound with specified volume.
        /// </summary>
        /// <param name="soundEffect">Sound to play.</param>
        /// <param name="volume">Volume of the sound.</param>
        public void playSingleSound(SoundEffect soundEffect, float volume)
        {
            soundEffect.Play(getGlobalVolume() * volume, 0, 0);
        }

        /// <summary>
        /// Play sound instance with specified volume.
        /// </summary>
        /// <param name="soundEffectInstance">Sound instance to play.</param>
        /// <param name="volume">Volume of the sound.</param>
        public void playContinuousSound(SoundEffectInstance soundEffectInstance, float volume)
        {
            // Play is only called the first time; later calls just refresh the flag and volume.
            if (!playedInstances.ContainsKey(soundEffectInstance))
            {
                playedInstances.Add(soundEffectInstance, true);
                soundEffectInstance.Play();
            }
            else
            {
                playedInstances[soundEffectInstance] = true;
            }
            soundEffectInstance.Volume = getGlobalVolume()*volume;
        }
    }
}
