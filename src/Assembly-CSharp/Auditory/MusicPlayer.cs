using BetterTags;
using UnityEngine;

namespace Auditory
{
    // The one music player, created on the title screen and kept across scene loads
    public class MusicPlayer : MonoBehaviour
    {
        public AudioClip DefaultMusic;

        private AudioSource _source;
        private AudioClip _previousTrack;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            gameObject.AddTag("music_player");
            _source = GetComponent<AudioSource>();
            if (_source == null)
            {
                _source = gameObject.AddComponent<AudioSource>();
            }
            _source.loop = true;
        }

        public void ResetToDefault()
        {
            _previousTrack = null;
            Play(DefaultMusic);
        }

        public void PlayMusic(AudioClip music)
        {
            _previousTrack = _source.clip;
            Play(music);
        }

        // Back to the track that played before the last PlayMusic (e.g. after a boss fight)
        public void PlayPreviousTrack()
        {
            Play(_previousTrack);
        }

        public void StopMusic()
        {
            _source.Stop();
        }

        private void Play(AudioClip music)
        {
            _source.clip = music;
            _source.Play();
        }
    }
}
