/*
 * Focus item that steps a slider while left or right is held. It steps at most once per TickDelay
 * seconds, with the time measured in Update through GetDelta.
 */
namespace Alsatix.Monocles
{
    using InControl;
    using UnityEngine;

    public class SliderFocusItem : SelectableFocusItem
    {
        public bool SFXOnValueChange;

        public UISlider Slider;

        /// <summary>
        /// How often to tick in seconds
        /// </summary>
        public float TickDelay;

        float _sinceLastTick;

        public override bool NeedsRawInput()
        {
            return true;
        }

        public override void ProcessInput()
        {
            var device = InputManager.ActiveDevice;

            var stickLeftRight = device.LeftStickX.Value;
            // The stick counts only past 0.9, close to full deflection.
            bool left = device.DPadLeft.IsPressed || stickLeftRight < -0.9f;
            bool right = device.DPadRight.IsPressed || stickLeftRight > 0.9f;

            // _sinceLastTick keeps growing while no direction is held, so the first press after a
            // pause steps at once; holding then repeats every TickDelay seconds.
            if (_sinceLastTick < TickDelay)
            {
                return;
            }

            if (!left && !right)
            {
                return;
            }

            _sinceLastTick = 0f;

            if (left)
            {
                if (SFXOnValueChange)
                {
                    PlaySFX(ConfirmSFX);
                }

                // Each tick moves one slider step: with numberOfSteps at 10, the value moves by
                // 0.1. If left and right are both held, both branches run in turn.
                Slider.value -= (1f / Slider.numberOfSteps);
            }

            if (right)
            {
                if (SFXOnValueChange)
                {
                    PlaySFX(ConfirmSFX);
                }

                Slider.value += (1f / Slider.numberOfSteps);
            }
        }

        void Update()
        {
            _sinceLastTick += GetDelta();
        }
    }
}
