using Alsatix.Monocles;
using UnityEngine;
using System;
using InControl;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    /// <summary>
    /// Behavior for the initial control screen before moving into the level select
    /// </summary>
    public class ControlsScreen : NetworkedComponent
    {
        // Whether or not the continue reminder is showing
        bool _reminderVisible;

        // Time since scene has started; used for timing transitions
        float _sinceStart;

        // Time until we automatically transition without user input
        public float AutomaticTransition;

        // Object that icon-izes how to continue -> show 
        public Transform ContinueIndicator;

        // Time before it's valid to hit select/hit a key to progress
        public float RequiredDelay;

        /// <summary>
        /// Set once a load is requested; stops Update from requesting it again on later frames.
        /// </summary>
        bool _transitioning;

        #region Unity Events

        // Setup the scene for the controls screen
        void Start()
        {
            _sinceStart = 0f;
            _reminderVisible = false;
        }

        // Add InControl support
        void Update()
        {
            if (_transitioning)
                return;

            _sinceStart += Time.deltaTime;
            // Input counts only after RequiredDelay, and the reminder appears at that same point.
            if (_sinceStart >= RequiredDelay)
            {
                var device = InputManager.ActiveDevice;

                // If they hit the select button, load the character select screen
                if (device.AnyButton)
                {
                    CallLoadLevel("character_select");
                    return;
                }

                // If the reminder isn't visible, show it
                if (!_reminderVisible)
                    ShowReminder();
            }
            
            // Checked even before RequiredDelay; if AutomaticTransition is smaller, the screen
            // advances without showing the reminder.
            if (_sinceStart >= AutomaticTransition)
            {
                CallLoadLevel("character_select");
            }
        }
        #endregion

        // Animate the "Press a button message in"
        void ShowReminder()
        {
            _reminderVisible = true;

            // Start an animation
            var slideIn = new GoTweenConfig();

            // Slides to x 0 keeping y and z, so the indicator's authored x offset decides where it
            // enters from.
            var endPos = ContinueIndicator.transform.localPosition;
            endPos.x = 0;

            slideIn.localPosition(endPos);
            slideIn.setEaseType(GoEaseType.CubicOut);

            Go.to(ContinueIndicator, .33f, slideIn);
        }

        public void CallLoadLevel(string toLoad)
        {
            // Set before sending so a later frame cannot send a second load request.
            _transitioning = true;

            // Call to the "server" since we aren't actually joining the game
            if (NetworkManager.IsNetworkedGame)
                Rpc("ControlsScreenLoadLevel", SendOptions.Server, toLoad);
            else
                ControlsScreenLoadLevel(toLoad);
        }

        [UncheckedRpc]
        private void ControlsScreenLoadLevel(string toLoad)
        {
            // Simply load the next level - If we're in a networked game, all clients will follow this onto the next level, if not, just this client will move onto the next level
            NetworkManager.LoadLevel(toLoad);
        }
    }
}
