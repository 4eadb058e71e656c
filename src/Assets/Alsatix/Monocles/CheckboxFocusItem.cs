using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// A focus item that represents a NGUI UIToggle
    /// </summary>
    public class CheckboxFocusItem : SelectableFocusItem
    {
        public UIToggle Toggle;

        /// <summary>
        /// Selecting the item flips the toggle each time instead of only setting it on.
        /// </summary>
        public override void CallOnItemSelect()
        {
            PlaySFX(ConfirmSFX);
            Toggle.value = !Toggle.value;
        }
    }
}
