/*
 * Forwards focus events to the UIButton on the same GameObject as NGUI messages: highlight and
 * unhighlight become OnHover true and false, and item selection becomes OnClick. An optional tween
 * plays on highlight and is rewound and disabled on unhighlight.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    ///     A monocle that responds to NGUI UIButton's OnHigh/OnUnhigh and applies animation and OnHover transitions to the button
    /// </summary>
    public class ButtonFocusHandler : MonoBehaviour
    {
        public UITweener HighlightTween;

        #region Event Callbacks (OnHighlight, OnUnHighlight)

        void OnHighlight()
        {
            var comp = gameObject.GetComponent<UIButton>();
            comp.SendMessage("OnHover", true);

            if (HighlightTween != null)
            {
                // Rewinding first makes each highlight replay from the start, even if an earlier
                // run was cut short.
                HighlightTween.ResetToBeginning();
                HighlightTween.PlayForward();
            }
        }

        void OnUnhighlight()
        {
            var comp = gameObject.GetComponent<UIButton>();
            comp.SendMessage("OnHover", false);

            if (HighlightTween != null)
            {
                HighlightTween.ResetToBeginning();
                HighlightTween.enabled = false;
            }
        }
        #endregion

        void OnItemSelect()
        {
            var comp = gameObject.GetComponent<UIButton>();
            comp.SendMessage("OnClick");
        }
    }
}
