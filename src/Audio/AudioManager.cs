using System.Collections.Generic;
using System.IO;
using CurseOfTheCrescentIsleDX.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace CurseOfTheCrescentIsleDX.Audio
{
    /// <summary>
    /// Loads the game's sounds, music included, from .wav files in one folder and plays them by
    /// name. Every play is a new instance, so a sound can overlap itself; the instances still
    /// playing are kept by name.
    /// </summary>
    public class AudioManager
    {
        // The share of full volume a fade takes away per millisecond: silent after two seconds.
        private const float FADE_PER_MILLISECOND = 1 / 2000f;

        private string folder;
        private Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();
        private Dictionary<string, List<SoundEffectInstance>> instances = new Dictionary<string, List<SoundEffectInstance>>();
        private bool fading;

        public AudioManager(Game game, string folder)
        {
            this.folder = folder;
        }

        public void LoadSound(string name)
        {
            sounds[name] = SoundEffect.FromFile(Path.Combine(folder, name + ".wav"));
        }

        public void PlaySound(string name)
        {
            PlaySound(name, 1f);
        }

        public void PlaySound(string name, float volume)
        {
            PlaySound(name, volume, 0f);
        }

        public void PlaySound(string name, float volume, float pitch)
        {
            PlaySound(name, volume, pitch, 0f);
        }

        public void PlaySound(string name, float volume, float pitch, float pan)
        {
            PlaySound(name, volume, pitch, pan, false);
        }

        public void PlaySound(string name, float volume, float pitch, float pan, bool loop)
        {
            SoundEffect sound;
            if (Global.soundOff || !sounds.TryGetValue(name, out sound))
                return;

            SoundEffectInstance instance = sound.CreateInstance();
            instance.Volume = MathHelper.Clamp(volume, 0, 1);
            instance.Pitch = MathHelper.Clamp(pitch, -1, 1);
            instance.Pan = MathHelper.Clamp(pan, -1, 1);
            instance.IsLooped = loop;
            instance.Play();

            if (!instances.ContainsKey(name))
                instances[name] = new List<SoundEffectInstance>();
            instances[name].Add(instance);
        }

        public void PlaySoundIfNotPlaying(string name)
        {
            if (!IsSoundActive(name))
                PlaySound(name);
        }

        public void PlaySoundIfNotPlaying(string name, float volume, float pitch, float pan)
        {
            if (!IsSoundActive(name))
                PlaySound(name, volume, pitch, pan);
        }

        public bool IsSoundActive(string name)
        {
            List<SoundEffectInstance> list;
            return instances.TryGetValue(name, out list) && list.Exists(i => i.State == SoundState.Playing);
        }

        public void StopSound(string name)
        {
            List<SoundEffectInstance> list;
            if (!instances.TryGetValue(name, out list))
                return;
            foreach (SoundEffectInstance instance in list)
                instance.Dispose();
            instances.Remove(name);
        }

        /// <summary>
        /// Stops every sound, and any fade with them.
        /// </summary>
        public void StopAllSounds()
        {
            foreach (string name in new List<string>(instances.Keys))
                StopSound(name);
            fading = false;
        }

        /// <summary>
        /// Starts lowering the volume of all that plays; calling it again goes on with the same fade.
        /// </summary>
        public void FadeAllSounds()
        {
            fading = true;
        }

        public void Update(GameTime gameTime)
        {
            float step = fading ? (float)gameTime.ElapsedGameTime.TotalMilliseconds * FADE_PER_MILLISECOND : 0;
            foreach (List<SoundEffectInstance> list in instances.Values)
            {
                list.RemoveAll(instance =>
                {
                    if (instance.State != SoundState.Stopped)
                    {
                        instance.Volume = MathHelper.Clamp(instance.Volume - step, 0, 1);
                        return false;
                    }
                    instance.Dispose();
                    return true;
                });
            }
        }
    }
}
