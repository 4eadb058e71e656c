/*
 * Drives a flying enemy that chases its target and lunges at it. Once its attack timer reaches
 * AttackTime and a path to the target exists, it flies in a straight line for AttackDuration
 * seconds at AttackSpeed, hitting players on contact. The lunge direction is fixed when the attack
 * starts, and the trail effect is shown for the lunge's length. The cooldown timer is zeroed when
 * the lunge ends, so AttackTime counts from the end of one lunge to the start of the next.
 */
using Auditory;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class Mummybat : Enemy
    {
        public float AttackDuration;
        public SoundEffectPlayer FlapSound;
        public ActorTrailEffect TrailEffect;

        protected override void Start()
        {
            base.Start();
            FlapSound.PlayLoopWithRandomizedStart();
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

        /// <summary>
        /// With no target the bat drops to Idle by writing _state directly and clears its
        /// direction.
        /// </summary>
        protected void HandleMovement()
        {
            if (_target != null)
            {
                _direction = DirectionTowardsTarget();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);
                _sinceLastAttack += Time.deltaTime;
                if (_sinceLastAttack >= AttackTime && HasPathToTarget())
                    CallStartAttack();
            }
            else if (_state != ActorState.Idle)
            {
                CallChangeAnimation("idle", false);
                _state = ActorState.Idle;
                _direction = Vector3.zero;
            }
        }

        private void CallStartAttack()
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("StartAttack", SendOptions.All, new object[0]);
            else
                StartAttack();
        }

        [ServerRpc]
        private void StartAttack()
        {
            ShowTrail(true);
            _state = ActorState.Attacking;
            if (_target == null)
            {
                _sinceAttackStarted = 0.0f;
                _direction = Vector3.zero;
                return;
            }

            _direction = _target.transform.position - transform.position;
            _direction.Normalize();
            _sinceAttackStarted = 0.0f;
            CallChangeAnimation("attack", false);
        }

        /// <summary>
        /// After AttackDuration seconds it resets the cooldown, then either re-aims toward the
        /// target for chasing or goes Idle. It hides the trail through the RPC wrapper. Until then
        /// it advances along the locked direction at AttackSpeed and checks for melee hits each
        /// frame.
        /// </summary>
        private void HandleAttack()
        {
            if (_sinceAttackStarted >= AttackDuration)
            {
                _sinceLastAttack = 0;
                if (_target == null)
                {
                    _state = ActorState.Idle;
                    _direction = Vector3.zero;
                }
                else
                {
                    _state = ActorState.Chasing;
                    _direction = (_target.transform.position - transform.position).normalized;
                }

                CallShowTrail(false);
            }
            else
            {
                _sinceAttackStarted += Time.deltaTime;
                UpdatePosition(_direction, AttackSpeed);
                CheckForMeleePlayerHit();
            }
        }

        public void CallShowTrail(bool val)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("ShowTrail", SendOptions.All, new object[] {val});
            else
                ShowTrail(val);
        }

        [ServerRpc]
        private void ShowTrail(bool val)
        {
            TrailEffect.SetVisible(val);
        }

        private void OnAnimationComplete(ActorAnimator animator)
        {
        }
    }
}
