/*
 * Objective that asks players to kill a share of the enemies on the objective's map layer. At
 * spawn time it counts the enemies on that layer, derives the required kills and shares both
 * values with all peers. Each update recounts, treats every missing enemy as a kill and pushes the
 * count when it changes. CheckForCompletion shows the kills remaining and marks the objective
 * complete when none are left.
 */
using System;
using System.Linq;
using Assets.Scripts.Utility;
using BetterTags;
using Mapgen.Common;
using Alsatix.Networking;
using UnityEngine;
using Vizier;

namespace Alsatix.Monocles
{
    public class KillAllEnemiesObjective : Objective
    {
        int _initialCount;
        int _kills;
        int _killsRequired;

        int _layer;

        public int MaxRequiredEnemies;
        public float RequiredPercentage;

        protected override void Start()
        {
            base.Start();
            CallSetObjectiveText("Vanquish all foes!");
        }

        public override void SpawnRequiredObjects(Map m, System.Random rand, ZoneInfo info, Autotiler tiler,
            ObjectiveCreationData data)
        {
            _layer = m.Layer;
            CallSetInitialValues();
        }

        void CallSetInitialValues()
        {
            var initCount = 0;
            var allEnemies = BetterTags.TagSystem.AllGameObjectsForTag("enemy");
            for (int i = 0; i < allEnemies.Count; ++i)
            {
                if (allEnemies[i].layer == _layer)
                {
                    initCount++;
                }
            }

            _initialCount = initCount;
            // Truncates initCount * RequiredPercentage, then clamps it to 0..MaxRequiredEnemies.
            // Example: 17 enemies at 0.6 give 10, and a MaxRequiredEnemies of 8 lowers that to 8;
            // a maximum of 0 makes the objective complete on its first check.
            _killsRequired = (int) (initCount * RequiredPercentage);
            _killsRequired = Mathf.Clamp(_killsRequired, 0, MaxRequiredEnemies);
            _kills = 0;

            if (NetworkManager.IsNetworkedGame)
            {
                Rpc("SetInitialValues", SendOptions.All, _initialCount, _killsRequired);
            }
            else
            {
                SetInitialValues(_initialCount, _killsRequired);
            }
        }

        [ServerRpc]
        void SetInitialValues(int initCount, int req)
        {
            _initialCount = initCount;
            _killsRequired = req;
        }

        void CallUpdateKills(int val)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                Rpc("UpdateKills", SendOptions.All, val);
            }
            else
            {
                UpdateKills(val);
            }
        }

        [ServerRpc]
        void UpdateKills(int kills)
        {
            _kills = kills;
        }

        public override void UpdateObjectiveState()
        {
            var enemiesLeft = 0;
            var allEnemies = BetterTags.TagSystem.AllGameObjectsForTag("enemy");
            for (var i = 0; i < allEnemies.Count; ++i)
            {
                if (allEnemies[i].layer == _layer)
                {
                    enemiesLeft++;
                }
            }
            // Any enemy on the layer that is no longer tagged counts as a kill, whatever removed
            // it.
            var currentKills = _initialCount - enemiesLeft;

            if (_kills != currentKills)
            {
                CallUpdateKills(_initialCount - enemiesLeft);
            }
        }

        public override bool CheckForCompletion()
        {
            if (_complete)
            {
                return true;
            }

            // If the text already matches and kills remain, nothing changes and false is returned.
            // A remaining count of zero or less completes the objective.
            var remainingKills = _killsRequired - _kills;
            var statusText = string.Format("Vanquish {0} foes.", remainingKills);
            if (_objectiveText != statusText && remainingKills > 0)
            {
                CallSetObjectiveText(statusText);
            }
            else if (remainingKills <= 0)
            {
                CallSetObjectiveComplete(true);
                CallSetObjectiveText("Capital! Proceed to the exit & make one's getaway.");
                return true;
            }

            return false;
        }
    }
}
