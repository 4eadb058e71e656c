/*
 * Hits players who stay inside a boss laser's trigger: once when they enter, then once every
 * TickTime seconds while they remain inside. Each player has a timer in PlayerHitDuration, which
 * is removed when they leave.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class BossLaserTrigger : MonocleBehavior
    {
        public BossLaser Laser;

        public List<TickEntry> PlayerHitDuration;
        public float TickTime;

        protected override void Start()
        {
            base.Start();
            PlayerHitDuration = new List<TickEntry>();
        }

        void OnTriggerEnter(Collider c)
        {
            var player = c.GetComponent<Player>();

            // A player who is already tracked gets no second entry and no extra hit.
            if (player != null && GetPlayerTickInfo(player) == null)
            {
                PlayerHitDuration.Add(new TickEntry(player));
                Laser.OnLaserHit(player);
            }
        }

        private TickEntry GetPlayerTickInfo(Player p)
        {
            foreach(var entry in PlayerHitDuration)
            {
                if (entry.Player == p)
                    return entry;
            }

            return null;
        }

        void OnTriggerExit(Collider c)
        {
            var player = c.GetComponent<Player>();

            if (player != null)
            {
                var entry = GetPlayerTickInfo(player);

                if (entry != null)
                    PlayerHitDuration.Remove(entry);
            }
        }

        void Update()
        {
            if (PlayerHitDuration.Count == 0)
                return;

            for(int i = PlayerHitDuration.Count - 1; i >= 0; i--)
            {
                var entry = PlayerHitDuration[i];
                entry.Time += Time.deltaTime;

                if (entry.Time >= TickTime)
                {
                    Laser.OnLaserHit(entry.Player);
                    // Subtracting TickTime instead of resetting keeps the leftover time, so the
                    // ticks stay on schedule. Each entry gets at most one hit per frame, even if a
                    // frame spans several ticks.
                    entry.Time -= TickTime;
                }
            }
        }
    }
}
