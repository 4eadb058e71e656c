/*
 * Drives a melee enemy that chases its target and lunges at it. Each frame UpdateForState
 * dispatches on _state. Idle stands still and looks for a target. Chasing moves toward the target
 * and counts up _sinceLastAttack; once AttackTime has passed and a path exists, an attack starts.
 * An attack fixes a dash direction, moves at AttackSpeed for AttackDuration, then returns to
 * Chasing or Idle. _canHit gates damage in OnEnemyHit: EnableSword sets it and the end of a lunge
 * clears it.
 */
using Auditory;
using Alsatix.Networking;
using System;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class BladeMummy : Enemy
    {
        public int AttackDamage;
        public float AttackDuration;
        public float AttackKnockback;
        public string AttackSFX;
        public ActorTrailEffect TrailEffect;

        private bool _canHit;

        /// <summary>
        /// Trail visibility follows the state: it is on for Attacking and off for every other
        /// state, so leaving an attack hides it again.
        /// </summary>
        protected override void OnStateChange(int stateval)
        {
            base.OnStateChange(stateval);
            ActorState state = (ActorState)stateval;
            switch (state)
            {
                case ActorState.Attacking:
                    TrailEffect.SetVisible(true);
                    break;
                default:
                    TrailEffect.SetVisible(false);
                    break;
            }
        }

        protected override void UpdateForState()
        {
            switch (_state)
            {
                case ActorState.Idle:
                    FreezeMovement();
                    LookForTarget();
                    break;
                case ActorState.Chasing:
                    LookForTarget();
                    HandleMovement();
                    break;
                case ActorState.Knockback:
                    HandleKnockback();
                    break;
                case ActorState.Attacking:
                    HandleAttack();
                    break;
            }
        }

        protected void HandleMovement()
        {
            if (_target != null)
            {
                _direction = DirectionTowardsTarget();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);
                // The attack timer only advances while chasing with a target; HandleAttack sets it
                // back to zero when a lunge ends.
                _sinceLastAttack += Time.deltaTime;
                if(_sinceLastAttack >= AttackTime && HasPathToTarget())
                {
                    CallStartAttack();
                }
            } else if (_state != ActorState.Idle)
            {
                _direction = Vector3.zero;
                CallChangeAnimation("idle", false);
                CallSetState(ActorState.Idle);
            }
        }

        private void CallStartAttack()
        {
            // In a networked game the start is sent by name as an RPC with SendOptions.All;
            // otherwise StartAttack runs locally.
            if(NetworkManager.IsNetworkedGame)
            {
                Rpc("StartAttack", SendOptions.All);
            }
            else
            {
                StartAttack();
            }
        }

        [ServerRpc]
        private void StartAttack()
        {
            // With no target the state is left as it was and only the attack timer is reset.
            if (_target == null)
            {
                _sinceAttackStarted = 0f;
                return;
            }

            CallSetState(ActorState.Attacking);
            // The lunge direction is taken once here and normalized, and HandleAttack keeps moving
            // along it without re-aiming.
            _direction = (_target.transform.position - this.transform.position);
            _direction.Normalize();
            _sinceAttackStarted = 0f;
            CallChangeAnimation("attack", false);
            SoundEffect se = Catalog<SoundEffect>.GetEntryByName(AttackSFX);
            se.Play(GetComponent<AudioSource>());
        }

        private void HandleAttack() 
        {
            // Example: with AttackDuration 0.5 and 0.25 s frames, the timer reads 0.5 after two
            // frames of movement, so the third frame ends the lunge instead of moving.
            if (_sinceAttackStarted >= AttackDuration)
            {
                _sinceLastAttack = 0f;
                // Clearing _canHit here means a collision reported after the lunge does no damage
                // until EnableSword sets it again.
                _canHit = false;
                if (_target == null)
                {
                    CallSetState(ActorState.Idle);
                    _direction = Vector3.zero;
                } 
                else
                {
                    CallSetState(ActorState.Chasing);
                    _direction = (_target.transform.position - this.transform.position).normalized;
                }
                return;
            }
                
            _sinceAttackStarted += Time.deltaTime;
            UpdatePosition(_direction, AttackSpeed);
        }

        private void OnAnimationComplete(ActorAnimator animator) { }

        private void EnableSword(ActorAnimator anim)
        {
            _canHit = true;
        }

        public void OnEnemyHit(Collider c)
        {
            if (_canHit)
            {
                Destroyable d = c.GetComponent<Destroyable>();
                if(d != null)
                {
                    // Damage grows with _loopCount: AttackDamage 10 and _loopCount 2 gives 10 × 3
                    // = 30.
                    d.TakeMeleeHit(this, AttackDamage * (1 + _loopCount), AttackKnockback);
                }
            }
        }
    }
}
