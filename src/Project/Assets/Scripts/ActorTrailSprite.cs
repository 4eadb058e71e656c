/*
 * Shows one frozen afterimage at a fixed world point for a set time, fading it out through three
 * curves sampled on the elapsed fraction. ShowForDuration resets the state and makes the sprite
 * visible. The owner must then call UpdateTrail every frame, because this class has no Update of
 * its own. The sprite hides itself once its duration has passed.
 */
using UnityEngine;

namespace Alsatix.Monocles {

    public class ActorTrailSprite : MonoBehaviour
    {

        private float _duration;
        /// <summary>
        /// The sprite starts finished, so an owner polling IsFinished skips it until
        /// ShowForDuration is called.
        /// </summary>
        private bool _finished = true;
        private Vector3 _pos;
        private float _sinceStart;
        private float _startAlpha;

        public AnimationCurve AlphaCurve;
        public AnimationCurve ColorCurve;
        public AnimationCurve FlashCurve;
        public SpriteRenderer Renderer;
        public Color TintColor;

        public bool IsFinished()
        {
            return _finished;
        }

        private void Start()
        {
            // The sprite stays hidden until the first ShowForDuration call enables it.
            Renderer.enabled = false;
        }

        public void ShowForDuration(Vector3 worldPosition, float time, float startAlpha)
        {
            _pos = worldPosition;
            _duration = time;
            _startAlpha = startAlpha;
            _sinceStart = 0;
            _finished = false;

            UpdatePosition();
            UpdateAlpha();
            Renderer.enabled = true;
        }

        /// <summary>
        /// Pinning the position each frame keeps the afterimage at the point where it was stamped,
        /// even if its transform moves with a parent.
        /// </summary>
        public void UpdateTrail()
        {
            if (_finished)
                return;

            // Force us to stay in place
            transform.position = _pos;

            UpdatePosition();
            UpdateAlpha();
            DisableIfFinished();

            // Time is added after the alpha and finish checks. The first update therefore samples
            // ratio 0, and the sprite disables on the frame after elapsed time reaches the
            // duration.
            _sinceStart += Time.deltaTime;
        }

        private void UpdatePosition()
        {
            transform.position = _pos;
        }

        private void UpdateAlpha()
        {
            // Example: with a duration of 0.08 and 0.04 elapsed, the ratio is 0.5. The clamp keeps
            // the ratio at 1 while late frames overshoot.
            float ratio = Mathf.Clamp01(_sinceStart / _duration);

            // FlashCurve scales the starting alpha of the flash overlay, and ColorCurve scales the
            // tint. The tint's own alpha is then replaced by the flash alpha.
            float alpha = _startAlpha * FlashCurve.Evaluate(ratio);
            Color flash = TintColor * ColorCurve.Evaluate(ratio);
            flash.a = alpha;
            Renderer.material.SetColor("_FlashColor", flash);

            Color color = Renderer.color;
            // AlphaCurve fades the sprite's own colour separately from the flash colour sent to
            // the material.
            color.a = AlphaCurve.Evaluate(ratio);
            Renderer.color = color;
        }

        private void DisableIfFinished()
        {
            if (_sinceStart >= _duration)
            {
                Disable();
            }
        }

        public void Disable()
        {
            _finished = true;
            Renderer.enabled = false;
        }
    }
}
