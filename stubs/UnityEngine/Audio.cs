// Stand-in for Unity's engine: AudioSource and ParticleSystem, which record what they are told and play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private bool m_playing;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        /// <summary>
        /// Unlike Unity, nothing here advances time during playback, so a non-looping clip stays
        /// isPlaying until Stop or Pause is called or time is set past its length.
        /// </summary>
        public float time { get; set; }

        /// <summary>Clips played with PlayOneShot, in order.</summary>
        public List<AudioClip> oneShots { get; } = new List<AudioClip>();

        public bool isPlaying
        {
            get { return m_playing && clip != null && (loop || time < clip.length); }
        }

        public void Play()
        {
            m_playing = true;
            time = 0f;
        }

        public void Stop()
        {
            m_playing = false;
            time = 0f;
        }

        public void Pause()
        {
            m_playing = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            oneShots.Add(clip);
        }

        /// <summary>
        /// volumeScale is ignored here; Unity scales the shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            oneShots.Add(clip);
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true)
        {
            isPlaying = true;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    child.isPlaying = true;
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            isPlaying = false;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    child.isPlaying = false;
                }
            }
        }

        public void Clear()
        {
        }
    }
}
