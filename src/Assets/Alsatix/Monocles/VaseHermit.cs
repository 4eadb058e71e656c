/*
 * A hiding enemy that stays invincible while idle and flees when the closest player comes within
 * FleeRange. The responsible peer, or the local game, picks a floor tile five units away and
 * starts fleeing, which first plays "show". OnShow then makes it vulnerable and switches to
 * Fleeing. When fleeing ends it goes back to Idle with "hide", and OnHide makes it invincible
 * again, so it can only be damaged between those two animation callbacks.
 */
using System;
using UnityEngine;
using Mapgen.Common;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    public class VaseHermit : Enemy
    {
        public Destroyable Destroyable;
        public float FleeRange;
        public float FleeSpeed;
        public float MaxFleeTime;

        private bool _doneFleeing;
        private float _fleeTime;
        private Vector3 _toFleeTo;

        protected override void Start () {
            base.Start ();
            Destroyable.Invincible = true; // Assures that the enemy is not damaged while hidden
            // Set directly rather than through CallSetState.
            _state = ActorState.Idle;
        }

        protected override void UpdateForState () {
            switch (_state) {
                case ActorState.Idle: UpdateIdle (); break;
                case ActorState.Fleeing: UpdateFleeing (); break;
                case ActorState.Knockback: HandleKnockback (); break;
            }
        }

        protected override void OnKnockbackComplete () {
            base.OnKnockbackComplete ();
            CallStartIdle ();
        }

        private void UpdateIdle () {
            if (ShouldScan ()) {
                Player closest = FindClosest ();
                if (closest == null) { FreezeMovement (); return; }
                // The distance is the full 3D magnitude.
                float range = (closest.transform.position - transform.position).magnitude;
                if (range <= FleeRange) {
                    CallStartFleeing ();
                } else {
                    FreezeMovement();
                }
            } else {
                FreezeMovement ();
            }
        }

        private void CallStartFleeing () {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject (NetworkObj)) {
                    // Only the responsible peer picks the random target, so all peers flee to the
                    // same point.
                    Rpc ("StartFleeing", SendOptions.All, FindFleeLocation ());
                }
            } else {
                StartFleeing (FindFleeLocation ());
            }
        }

        [ServerRpc]
        private void StartFleeing (Vector3 toFleeTo) {
            _toFleeTo = toFleeTo;
            _doneFleeing = false;
            _fleeTime = 0;
            CallChangeAnimation ("show");
        }

        private void OnShow (ActorAnimator anim) {
            Destroyable.Invincible = false;
            CallSetState (ActorState.Fleeing);
            CallChangeAnimation ("run");
        }

        private Vector3 FindFleeLocation () {
            if (_map == null) { GetMap (); }
            // A normalized point inside the unit circle lies on the unit circle, so every
            // candidate lies exactly 5 units away in the XY plane.
            Vector3 location = transform.position + (Vector3)UnityEngine.Random.insideUnitCircle.normalized * 5f;
            int tries = 0;
            // The (int) casts truncate toward zero, so a candidate at x = -0.5 is checked against
            // tile column 0.
            while (_map.GetTopmostTile ((int)location.x, (int)location.y) != TileType.Floor) {
                // No floor found around: stay where we are.
                if (++tries > 100) { return transform.position; }
                location = transform.position + (Vector3)UnityEngine.Random.insideUnitCircle.normalized * 5f;
            }
            return location;
        }

        private void UpdateFleeing () {
            if (IsDead || _doneFleeing) { return; }
            _fleeTime += Time.deltaTime;
            if (_fleeTime >= MaxFleeTime) {
                _doneFleeing = true;
            } else {
                _direction = _toFleeTo - transform.position;
                float range = _direction.magnitude;
                // The arrival threshold scales with frame time: FleeSpeed 4 and a 0.02 s frame
                // give 0.16 units. The enemy still moves on the frame it arrives.
                if (range < FleeSpeed * Time.deltaTime * 2f) { _doneFleeing = true; }
                _direction.Normalize ();
                UpdatePosition (_direction, GetSpeed ());
                UpdateFacing (_direction.x, _direction.y);
                UpdateAnimation (_direction);
            }
            if (_doneFleeing) {
                _direction = Vector3.zero;
                CallStartIdle ();
            }
        }

        private void CallStartIdle () {
            CallSetState (ActorState.Idle);
            // Setting Idle here stops fleeing updates at once; invincibility returns only in
            // OnHide, after "hide" has played.
            CallChangeAnimation ("hide");
        }

        private void OnHide (ActorAnimator anim) {
            FreezeMovement ();
            Destroyable.Invincible = true;
            CallChangeAnimation ("idle");
            CallSetState (ActorState.Idle);
        }

        protected override void OnAnimationChange (string newAnimation) {
        }
    }
}
