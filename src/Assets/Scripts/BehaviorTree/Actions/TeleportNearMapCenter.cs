/*
 * Teleports the enemy to a free point around the map center after Delay seconds. On the first tick
 * it goes idle, freezes and becomes invincible; it returns Running while the timer builds from
 * "delta_time", then tries a jump, restores vulnerability and succeeds. DoTeleport draws random
 * candidates at a distance between MinRangeFromTarget and MaxRangeFromTarget from the center, and
 * IsValidLocation accepts one only if it lies inside the map and no collider on the masked layer
 * overlaps a sphere of TeleportSpaceRadius there.
 */
using UnityEngine;
using TinyJSON;

namespace Alsatix.Monocles
{
	public class TeleportNearMapCenter : Powers.Node
	{
		public string ParentName;
        public float Delay = 0f;
        public float MinRangeFromTarget;
        public float MaxRangeFromTarget;
        public float TeleportSpaceRadius;
        /// <summary>
        /// Time waited so far; excluded from serialization and Clone, and zeroed in Reset so each
        /// run waits the full Delay.
        /// </summary>
        [Exclude] private float _sinceDelayStart = 0f;

        public TeleportNearMapCenter() { }

        public override Powers.Node Clone()
        {
            return new TeleportNearMapCenter
            {
                ParentName = this.ParentName,
                Delay = this.Delay,
                MinRangeFromTarget = this.MinRangeFromTarget,
                MaxRangeFromTarget = this.MaxRangeFromTarget,
                TeleportSpaceRadius = this.TeleportSpaceRadius
            };
        }

        public override void Reset()
        {
            base.Reset();
            _sinceDelayStart = 0f;
        }

        public override Powers.ReturnState Tick(Powers.Context c) 
        {
            if(this._finished) return this._finalState;

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);

            // Setup happens once, so invincibility lasts from the first tick until the teleport
            // tick.
            if(this._currentState == Powers.ReturnState.Unvisited)
            {		
				parent.CallSetState(ActorState.Idle);
				parent.FreezeMovement();

                SetPhaseState(parent, false);
            }

            // Teleport after delay
            if(_sinceDelayStart >= Delay)
            {
                // The check comes before time is added, so Delay 0 teleports on the first tick,
                // and with Delay 0.5 and delta 0.2 totals of 0.2, 0.4 and 0.6 mean the fourth tick
                // teleports.
                DoTeleport(parent);
                SetPhaseState(parent, true);
                return this.SetFinalState(Powers.ReturnState.Success);
            }

            _sinceDelayStart += c.GetFloat("delta_time");
            return this.SetCurrentState(Powers.ReturnState.Running);
        }

        /// <summary>
        /// isSolid false makes the enemy invincible and true makes it vulnerable again.
        /// </summary>
        private void SetPhaseState(BehaviorTreeEnemy parent, bool isSolid)
        {
            var destroyable = parent.GetComponent<Destroyable>();
            destroyable.Invincible = !isSolid;
        }

        /// <summary>
        /// With no target or no valid point the enemy stays put, but the node still clears
        /// invincibility and succeeds.
        /// </summary>
        private void DoTeleport(BehaviorTreeEnemy parent)
        {
            if(!parent.HasTarget()) return;
            
            var map = parent.GetCurrentMap();
            // Example: parent layer 8 tests only layer 13, giving mask 8192.
            int collisionMask = 1 << (parent.gameObject.layer + 5); // collision layer is the parent's layer offset by 5
            // Example: a 40 by 30 map gives a center of (20, 15, 0), and candidates are measured
            // from it, not from the target.
            Vector3 mapCenter = new Vector3(map.Width / 2f, map.Height / 2f, 0);

            // Generate candidate target positions
            Vector3 randomLoc = mapCenter + (Random.Range(MinRangeFromTarget, MaxRangeFromTarget) * (Vector3)Random.insideUnitCircle.normalized);
            // The loop tests at most six candidates; a seventh is generated when iteration reaches
            // 6 but never tested, so iteration below 6 means a valid point was found.
            int iteration = 0;

            // Pick a spawn location
            while(iteration < 6 && !IsValidLocation(randomLoc, collisionMask, map))
            {
                ++iteration;
                randomLoc = mapCenter + (Random.Range(MinRangeFromTarget, MaxRangeFromTarget) * (Vector3)Random.insideUnitCircle.normalized);
            }
			
            // If a valid spawn piont was found tell the enemy to jump to it 
            if(iteration < 6) { parent.CallJumpToPosition(randomLoc); }
            // Otherwise we just dont do anything.
        }

        /// <summary>
        /// The layer argument is a bit mask; points must lie within [0, Width) and [0, Height), and
        /// any overlapping collider rejects them.
        /// </summary>
        private bool IsValidLocation(Vector3 pos, int layer, Mapgen.Common.Map map)
        {
            // Invalid if outside of the map
            if(pos.x < 0 || pos.y < 0 || pos.x >= map.Width || pos.y >= map.Height)
            {
                return false;
            }

            // Invalid if there are colliders in the area
            var overlaps = Physics.OverlapSphere(pos, TeleportSpaceRadius, layer);
            if(overlaps != null && overlaps.Length > 0)
            {
                return false;
            }

            return true;
        }
    }
}
