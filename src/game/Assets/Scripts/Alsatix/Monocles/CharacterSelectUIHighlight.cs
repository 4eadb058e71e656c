using UnityEngine;

/// <summary>
/// A little UI element that highlights in the character select screen
/// </summary>
namespace Alsatix.Monocles
{
    /// <summary>
    ///     Behavior for a UI element in the character select screen that periodically "highlights" itself with a quick sliding transition
    /// </summary>
    public class CharacterSelectUIHighlight : MonoBehaviour
    {
        /// <summary>
        ///     After a transition has completed - How long until the next transition should occur
        /// </summary>
        public float DelayTime;

        /// <summary>
        ///     End position of the transition
        /// </summary>
        public Vector3 EndPosition;

        /// <summary>
        ///     Start position of the transition
        /// </summary>
        public Vector3 StartPosition;

        /// <summary>
        ///     How long the transition should take
        /// </summary>
        public float TransitionTime;

        /// <summary>
        /// Time counted since the last slide finished; reset only by the completion handler.
        /// </summary>
        float _sinceLastTransition;

        /// <summary>
        /// True while a slide runs; Update counts no time then.
        /// </summary>
        bool _transitioning;

        #region Unity Events

        // Update transition status for the current object and initiate transitions
        void Update()
        {
            if (_transitioning)
                return;

            _sinceLastTransition += Time.deltaTime;

            // With DelayTime 2 and TransitionTime 0.5, a slide starts about every 2.5 seconds
            // after the first.
            if (_sinceLastTransition >= DelayTime)
                StartTransition();
        }
        #endregion

        // Start transition start->end
        void StartTransition()
        {
            _transitioning = true;

            var config = new GoTweenConfig();
            config.localPosition(EndPosition);
            config.setEaseType(GoEaseType.QuadInOut);

            // Start a tween start->end
            transform.localPosition = StartPosition;
            // The object was snapped to StartPosition just above, so every slide replays the same
            // start to end path.
            var tween = Go.to(transform, TransitionTime, config);

            // If the tween never completes, no further transition starts.
            tween.setOnCompleteHandler(delegate { _sinceLastTransition = 0; _transitioning = false; });
        }
    }
}
