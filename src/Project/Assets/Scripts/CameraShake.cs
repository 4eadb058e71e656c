/*
 * Shakes the camera by adding a random x/y offset to its local position every late update until
 * the requested duration runs out. ShakePlayerCamera finds the camera tagged "camera" and forwards
 * the request to it.
 */
using UnityEngine;

namespace Alsatix.Monocles {

    public class CameraShake : MonoBehaviour
    {

        private float _duration = 0;
        private float _magnitude = 0;

        private bool _shaking = false;
        private float _timeSinceStart = 0;

        public static void ShakePlayerCamera(float duration, float magnitude)
        {
            GameObject cameraOb = BetterTags.TagSystem.GameObjectForTag("camera");
            CameraShake shake = cameraOb.GetComponent<CameraShake>();
            shake.Shake(duration, magnitude);
        }

        public void Shake(float duration, float magnitude) {
            // Scaling by the screen-shake setting happens before the comparison. A setting of 0
            // therefore gives magnitude 0, which always replaces a running shake.
            magnitude *= GameSettings.ScreenShake;

            // A weaker request never interrupts a stronger running shake. For example, a running
            // 0.3 ignores a new 0.2, while a new 0.4 restarts the timer.
            if (_shaking && magnitude > 0 && _magnitude > magnitude)
                return;

            _timeSinceStart = 0;
            _duration = duration;
            _magnitude = magnitude;
            _shaking = true;
        }

        private void LateUpdate() {
            if (_shaking) {
                _timeSinceStart += Time.deltaTime;
                // The frame that reaches the duration still applies one last offset after the
                // shake is marked finished.
                if (_timeSinceStart >= _duration) {
                    FinishShake();
                }
                Vector3 shake = new Vector3(
                    UnityEngine.Random.Range(-_magnitude, _magnitude),
                    UnityEngine.Random.Range(-_magnitude, _magnitude),
				0);
                transform.localPosition += shake;
            }
        }

        private void FinishShake() {
            _shaking = false;
        }

    }
}
