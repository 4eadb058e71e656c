using Alsatix.Monocles;
using UnityEngine;

namespace Auditory
{
    // Plays a sound effect from the catalog in a loop on the object's AudioSource (footsteps, wings...)
    public class SoundEffectPlayer : MonoBehaviour
    {
        public string SFXName;

        private AudioSource _source;

        void Awake()
        {
            _source = GetComponent<AudioSource>();
        }

        public void PlayLoop()
        {
            if (_source.isPlaying)
            {
                return;
            }

            Catalog<SoundEffect>.GetEntryByName(SFXName).Play(_source);
            _source.loop = true;
        }

        public void PlayLoopWithRandomizedStart()
        {
            if (_source.isPlaying)
            {
                return;
            }

            PlayLoop();
            if (_source.clip != null)
            {
                _source.time = Random.Range(0f, _source.clip.length);
            }
        }

        public void StopLoop()
        {
            _source.Stop();
        }
    }
}
