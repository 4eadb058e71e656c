using System;
using System.Collections.Generic;
using BetterTags;
using UnityEngine;

namespace Alsatix.Monocles
{
    // Manages the dialog that shows up to players when they touch a relic during a local MP game
    public class LocalMultiplayerRelicUI : MonoBehaviour
    {
        public List<RelicSwitchingUI> RelicUIs;
        private readonly List<Player> _players = new List<Player>(4);

        /// <summary>
        /// Visible starts false, so Update does nothing until Show has been called.
        /// </summary>
        public LocalMultiplayerRelicUI()
            : base()
        {
            Visible = false;
        }

        public bool Visible { get; private set; }

        public void Show()
        {
            // The player list is rebuilt on every call. RelicUIs needs at least as many entries as
            // there are tagged players, or the indexing below throws.
            var objs = TagSystem.AllGameObjectsForTag("player");
            _players.Clear();
            foreach (var obj in objs)
            {
                var p = obj.GetComponent<Player>();
                _players.Add(p);
            }

            // Sort the players by number so that Player1's relic is on UI 0, etc.
            _players.Sort(delegate(Player a, Player b) { return a.GetPlayerNumber().CompareTo(b.GetPlayerNumber()); });

            for (int i = 0; i < _players.Count; ++i)
            {
                _players[i].CallFreezePlayer(true);
                _players[i].Paused = true;
                RelicUIs[i].Player = _players[i];
                RelicUIs[i].SetVisible(true);
            }

            Visible = true;
        }

        void Update()
        {
            if (!Visible) return;

            // Check if all UIs are done. If so, restore movement to both players
            foreach (RelicSwitchingUI ui in RelicUIs)
            {
                if (ui.Visible) return;
            }

            // This runs only once per Show, because Visible is cleared right after and later
            // frames return early.
            RestoreMovementToPlayers();

            Visible = false;
        }

        void RestoreMovementToPlayers()
        {
            foreach (Player p in _players)
            {
                p.CallFreezePlayer(false);
                if (p.CurrentInteractionZone != null)
                {
                    // The prompt is re-shown only for players who still have an interaction zone.
                    p.CurrentInteractionZone.SetPromptVisible(true);
                }
                p.Paused = false;
            }
            // Clearing the list means a later Show always starts from the players tagged at that
            // moment.
            _players.Clear();
        }
    }
}
