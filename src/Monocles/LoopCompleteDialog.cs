/*
 * Shows a dialog when the persistent game info asks for the loop notifier, and keeps the players
 * this peer owns paused while it is up. Update re-applies the pause each frame until OnClose hides
 * the dialog and releases them.
 */
using BetterTags;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class LoopCompleteDialog : MonoBehaviour
    {
        public GameObject Root;
        private Player _player;
        private bool _visible;

        public void SetVisible(bool val)
        {
            Root.SetActive(val);
            if (val)
            {
                PausePlayers(true);
            }

            _visible = val;
        }

        private void Start()
        {
            var game = PersistentGameInfo.Instance;
            if (game == null) return;

            // Because of the null check above, a scene without PersistentGameInfo never shows the
            // dialog.
            if (game.ShowLoopNotifier) SetVisible(true);
        }

        public void OnClose()
        {
            SetVisible(false);
            PausePlayers(false);
            // Clearing the flag stops the next Start from opening the dialog again.
            PersistentGameInfo.Instance.ShowLoopNotifier = false;
        }

        private void PausePlayers(bool isPaused)
        {
            var players = TagSystem.AllGameObjectsForTag("player");
            foreach (var playerObj in players)
            {
                var player = playerObj.GetComponent<Player>();
                // Each peer pauses only the players it is responsible for.
                if (NetworkManager.ResponsibleForObject(player.GetNetworkedObject()))
                {
                    player.Paused = isPaused;
                }
            }
        }

        private void Update()
        {
            // Synchronize pause state once again with the players
            if (_visible)
            {
                PausePlayers(_visible);
            }
        }
    }
}
