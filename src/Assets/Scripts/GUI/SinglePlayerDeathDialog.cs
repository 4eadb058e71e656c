/*
 * Death dialog that shows the lives remaining. While it is visible, an Action1 press on the active
 * device hides it, spends one life and resurrects the tagged player.
 */
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    using InControl;

    using UnityEngine;

    public class SinglePlayerDeathDialog : MonoBehaviour
    {
        public GameObject Root;

        public UILabel LivesLabel;

        bool _visible;

        public void SetVisible(bool val)
        {
            Root.SetActive(val);
            // The label is refreshed on every call, including when hiding.
            LivesLabel.text = PersistentGameInfo.Instance.LivesRemaining.ToString();
            _visible = val;
        }


        void Update()
        {
            if (!_visible)
            {
                return;
            }

            InputDevice device = InputManager.ActiveDevice;
            if (device.Action1.WasPressed)
            {
                // Hiding first clears _visible, so later frames return early and one press spends
                // only one life.
                SetVisible(false);

                var player = BetterTags.TagSystem.GameObjectForTag("player").GetComponent<Player>();
                PersistentGameInfo.Instance.CallIncrementLives(-1);
                player.Ressurect();
            }
        }
    }
}
