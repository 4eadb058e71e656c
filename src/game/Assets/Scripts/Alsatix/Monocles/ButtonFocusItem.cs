using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    ///     A focus item that represents a NGUI UIButton for highlight events
    /// </summary>
    public class ButtonFocusItem : FocusItem
    {
        public UIButton Button;

        /// <summary>
        /// Focus availability mirrors the NGUI button's enabled state.
        /// </summary>
        public override bool IsEnabled()
        {
            return Button.isEnabled;
        }
    }
}
