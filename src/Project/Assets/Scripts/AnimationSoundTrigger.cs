/*
 * On each PlayClip call, looks up the catalog sound effect named SFXName and plays it through
 * ToPlay.
 */
using UnityEngine;

using Auditory;

namespace Alsatix.Monocles {
    public class AnimationSoundTrigger : MonoBehaviour
    {
        public string SFXName;
        public AudioSource ToPlay;

        private void PlayClip()
        {
            var sfx = Catalog<SoundEffect>.GetEntryByName(SFXName);
            sfx.Play(ToPlay);
        }
    }
}
