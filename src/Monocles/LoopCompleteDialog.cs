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

            if (game.ShowLoopNotifier) SetVisible(true);
        }

        public void OnClose()
        {
            SetVisible(false);
            PausePlayers(false);
            PersistentGameInfo.Instance.ShowLoopNotifier = false;
        }

        private void PausePlayers(bool isPaused)
        {
            var players = TagSystem.AllGameObjectsForTag("player");
            foreach (var p in players)
            {
                var p2 = p.GetComponent<Player>();
                if (NetworkManager.ResponsibleForObject(p2.GetNetworkedObject()))
                {
                    p2.Paused = isPaused;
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
