/*
 * Focus item that shows a highlight object and plays the confirm sound when highlighted. It also
 * gives subclasses a frame delta that can ignore the time scale.
 */
namespace Alsatix.Monocles
{
    using UnityEngine;

    public class SelectableFocusItem : FocusItem
    {
        public FocusManager Parent;

        public GameObject HighlightElement;

        protected float _lastTime;

        /// <summary>
        /// With Parent.IgnoreTimeScale, the delta is the real time since the last call, so it keeps
        /// advancing while the time scale is 0. Call it once per frame, since a second call returns
        /// nearly zero. The first call measures from a _lastTime of 0 and so returns the whole time
        /// since startup.
        /// </summary>
        protected float GetDelta()
        {
            float delta = Time.deltaTime;
            if (Parent.IgnoreTimeScale)
            {
                float realTimeSinceStart = Time.realtimeSinceStartup;
                delta = realTimeSinceStart - _lastTime;
                _lastTime = realTimeSinceStart;
            }
            return delta;
        }

        public override void CallOnHighlight()
        {
            PlaySFX(ConfirmSFX);
            HighlightElement.SetActive(true);
        }

        public override void CallOnUnhighlight()
        {
            HighlightElement.SetActive(false);
        }

        public override void CallOnItemSelect()
        {
        }
    }
}
