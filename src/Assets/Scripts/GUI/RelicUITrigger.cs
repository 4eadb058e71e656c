/*
 * Zone that offers the relic switching UI to a player who steps into it. Entering shows the prompt
 * and registers this trigger with the player, but only for players that this instance is
 * responsible for over the network. ProcessInput opens the UI on an Action1 press: the player's
 * own child UI in networked play, or a shared tagged UI in local multiplayer.
 */
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    using UnityEngine;

    using InControl;

    public class RelicUITrigger : InteractionTrigger
    {
        public Player _currentPlayer;

        void OnTriggerEnter(Collider c)
        {
            Player p = c.GetComponent<Player>();

            // Players this instance is not responsible for are ignored, so only the controlling
            // machine shows prompts.
            if (p == null || !Alsatix.Networking.NetworkManager.ResponsibleForObject(p.GetNetworkedObject()))
            {
                return;
            }

            _currentPlayer = p;

            SetPromptVisible(true);

            _currentPlayer.SetInteractionTrigger(this);
        }

        void OnTriggerExit(Collider c)
        {
            Player p = c.GetComponent<Player>();

            if (p == null || !Alsatix.Networking.NetworkManager.ResponsibleForObject(p.GetNetworkedObject()))
            {
                return;
            }

            // Exits that happen while the player's collision detection is off leave the prompt and
            // the registration in place.
            if (!p.GetComponent<Rigidbody>().detectCollisions)
            {
                return;
            }

            SetPromptVisible(false);
            // Clears the registration on the player stored at entry.
            _currentPlayer.SetInteractionTrigger(null);
        }


        public override void ProcessInput(InputDevice device)
        {
            if (device.Action1.WasPressed)
            {
                SetPromptVisible(false);

                switch (PersistentGameInfo.Instance.GameType)
                {
                    case GameType.LocalMP:
                        ShowForLocalPlayers();
                        break;
                    case GameType.NetworkMP:
                        ShowForNetworkPlayer();
                        break;
                }
            }
        }

        void ShowForNetworkPlayer()
        {
           RelicSwitchingUI ui = _currentPlayer.GetComponentInChildren<RelicSwitchingUI>();
           ui.SetVisible(true);
            // RelicSwitchingUI.HandleNetworkClose undoes this freeze and pause when the UI closes.
            _currentPlayer.CallFreezePlayer(true);

            _currentPlayer.Paused = true;
        }

        void ShowForLocalPlayers()
        {
            var ui = BetterTags.TagSystem.GameObjectForTag("relics_local_mp");
            var script = ui.GetComponent<LocalMultiplayerRelicUI>();
            // Show is only called when the shared UI is not already open.
            if (!script.Visible)
            {
                script.Show();
            }
        }
    }
}
