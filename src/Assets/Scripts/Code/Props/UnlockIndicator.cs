/*
 * Shows a networked object's lock state. It starts locked, and the responsible peer broadcasts
 * changes, which swap the sprite and stop or play the particle effect.
 */
using Alsatix.Monocles;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
    public class UnlockIndicator : MonocleBehavior {
        private bool _locked;
        public Sprite LockedSprite;

        public ParticleSystem Particles;

        public SpriteRenderer Renderer;
        public Sprite UnlockedSprite;

        /// <summary>
        /// In a networked game, a peer that isn't responsible waits for the responsible peer's
        /// broadcast, so IsLocked returns false there until it arrives.
        /// </summary>
        protected override void Start() {
            base.Start();
            CallSetIsLocked(true);
        }

        public bool IsLocked() {
            return _locked;
        }

        public void CallSetIsLocked(bool state) {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("SetIsLocked", SendOptions.All, state);
                }
            } else {
                SetIsLocked(state);
            }
        }

        [ServerRpc]
        private void SetIsLocked(bool state) {
            _locked = state;
            Renderer.sprite = state ? LockedSprite : UnlockedSprite;

            // The particles run only while the object is unlocked.
            if (state) {
                Particles.Stop();
            } else {
                Particles.Play();
            }
        }
    }
}
