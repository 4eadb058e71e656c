using UnityEngine;

namespace Alsatix.Monocles {
    public class CameraFollow : MonoBehaviour {
        private Vector3 _vel = Vector3.zero;
        public Player Follow;
        public float FollowVelMultiplier = 3f;
        public float HurryFactor = 2f;
        public float LookDamping;

        /// <summary>
        /// Runs in LateUpdate so the player has already moved this frame. The camera is then set to
        /// render only the player's layer.
        /// </summary>
        private void LateUpdate() {
            if (Follow == null) {
                return;
            }

            if (GetComponent<Camera>().cullingMask != Follow.gameObject.layer) {
                GetComponent<Camera>().cullingMask = 1 << Follow.gameObject.layer;
            }

            Vector3 origFollow = Follow.transform.position;
            Vector3 targetVel = Follow.Velocity * FollowVelMultiplier;
            float damp = LookDamping;

            // If the player has changed direction very suddenly, we want to move the camera quicker.
            if (Vector3.Dot(targetVel, _vel) < -0.8f) {
                damp *= HurryFactor;
            }

            // If the player is paused, we apply xtra depth damping.
            if (Follow.Paused) {
                targetVel = Vector3.zero;
                damp *= HurryFactor * 10;
            }

            // This controls the camera lagging behind the followee.
            _vel = Vector3.Lerp(_vel, targetVel, damp * Time.deltaTime);

            Vector3 dampVel = _vel.normalized;
            // Keeps the camera's own z, so only x and y track the player, offset by the lagged
            // velocity.
            Vector3 newPos = new Vector3(origFollow.x, origFollow.y, transform.position.z) + _vel;

            transform.position = Vector3.SmoothDamp(transform.position, newPos, ref dampVel, Time.deltaTime);
        }
    }
}
