/*
 * Drives a ranged enemy that keeps away from its target. Inside FleeRange it runs directly away at
 * FleeSpeed; outside it stands still; either way its attack timer runs. When the timer reaches
 * AttackTime it aims at the target, turns its gun to the angle from the gun's spawn point, and
 * plays the attack animation. That animation's events start and stop the gun and end the attack.
 * The attack direction is replicated as a packed int after the base network data, and remote
 * instances use it for facing while they interpolate toward a predicted position.
 */
using System.IO;
using Auditory;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class Scorpeyeon : Enemy
    {
        /// <summary>
        /// Normalised aim toward the target, set when an attack starts and sent over the network.
        /// </summary>
        private Vector3 _attackDirection;
        private bool _flipped;
        private readonly short _lastAngle;
        /// <summary>
        /// Value of _attackDirection at the last NetSerialize, compared against the current one to
        /// decide whether a write is needed.
        /// </summary>
        private Vector3 _lastAttackDir;
        public float AttackDuration;
        public float FleeRange;
        public float FleeSpeed;
        public EnemyGun Gun;
        public SoundEffectPlayer MoveSound;
        public GameObject TailSegment;

        /// <summary>
        /// Zero while Attacking, so it stays put for the whole attack.
        /// </summary>
        public override float GetSpeed()
        {
            if (_state == ActorState.Attacking)
                return 0;
            return base.GetSpeed();
        }

        /// <summary>
        /// The packed direction is written after the base data, and NetDeserialize reads it back in
        /// the same order.
        /// </summary>
        public override void NetSerialize(BinaryWriter writer)
        {
            base.NetSerialize(writer);
            _lastAttackDir = _attackDirection;
            var intDir = DataPacking.DirToInt(_attackDirection);
            writer.Write(intDir);
        }

        public override void NetDeserialize(BinaryReader reader, long timestamp)
        {
            base.NetDeserialize(reader, timestamp);
            var intDir = reader.ReadInt32();
            _attackDirection = DataPacking.IntToDir(intDir);
        }

        protected override bool ShouldWriteNetworkData()
        {
            return base.ShouldWriteNetworkData() || _lastAttackDir != _attackDirection;
        }

        /// <summary>
        /// Remote copies move a fraction of the way to the predicted position each frame. With
        /// MovementLerpMultiplier 10 and a 0.016 s frame, that is 16 percent of the remaining
        /// distance.
        /// </summary>
        public override void UpdateNetworkInstance()
        {
            var predPos = GetPredictedPosition();
            transform.position = Vector3.Lerp(transform.position, predPos, MovementLerpMultiplier * Time.deltaTime);
            UpdateFacing(_attackDirection.x, _attackDirection.y);
            _timeDiff += GetDeltaTimeAsLong();
            UpdateSortOrder();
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

        private void HandleAttack()
        {
            FreezeMovement();
            UpdateFacing(_attackDirection.x, _attackDirection.y);
        }

        /// <summary>
        /// Sends a facing update only when the aim crosses between left and right. It sends a gun
        /// angle only when that angle differs from _lastAngle by more than 0.001.
        /// </summary>
        private void HandleFireInfo(Vector3 dir, float angle)
        {
            var newFlip = dir.x < 0;
            if (_flipped != newFlip)
            {
                _flipped = newFlip;
                CallUpdateFacing(dir.x, dir.y);
            }

            if (!MMath.Approx(_lastAngle, angle, 0.001f))
                CallSetGunAngle(angle);
        }

        /// <summary>
        /// Compares squared distance with FleeRange squared to skip a square root: with FleeRange
        /// 4, a target 3 away gives 9 &lt; 16, so it flees. The attack fires on the timer whether
        /// it is fleeing or standing.
        /// </summary>
        protected void HandleMovement()
        {
            if (_target != null)
            {
                _direction = DirectionAwayFromTarget();
                var distance = (_target.transform.position - transform.position).sqrMagnitude;
                if (distance < FleeRange * FleeRange)
                {
                    CallChangeAnimation("run", false);
                    UpdatePosition(_direction, FleeSpeed);
                    UpdateFacing(_direction.x, _direction.y);
                }
                else
                {
                    CallChangeAnimation("idle", false);
                    FreezeMovement();
                }

                UpdateAnimation(_direction);
                _sinceLastAttack += Time.deltaTime;
                if (_sinceLastAttack >= AttackTime)
                    CallStartAttack();
            }
            else if (_state != ActorState.Idle)
            {
                CallChangeAnimation("idle", false);
                CallSetState(ActorState.Idle);
                _direction = Vector3.zero;
            }
        }

        private void UpdateAttackDirection()
        {
            if (_target != null)
                _attackDirection = (_target.transform.position - transform.position).normalized;
            else
                _attackDirection = Vector3.zero;
        }

        private void CallStartAttack()
        {
            // The aim is updated on the calling peer before the attack starts.
            UpdateAttackDirection();
            if (NetworkManager.IsNetworkedGame)
                Rpc("StartAttack", SendOptions.All, new object[0]);
            else
                StartAttack();
        }

        [ServerRpc]
        private void StartAttack()
        {
            if (_target == null)
            {
                _sinceAttackStarted = 0.0f;
                return;
            }

            CallSetState(ActorState.Attacking);
            _sinceAttackStarted = 0.0f;
            if (NetworkManager.ResponsibleForObject(NetworkObj))
            {
                _attackDirection = (_target.transform.position - transform.position).normalized;
                HandleFireInfo(_attackDirection, GetAttackAngle());
            }

            CallChangeAnimation("attack", false);
        }

        /// <summary>
        /// Animation event: the tail segment shows and the gun fires from here until OnStopFiring.
        /// </summary>
        private void OnStartFiring(ActorAnimator anim)
        {
            TailSegment.SetActive(true);
            Gun.StartFiring();
        }

        private void OnStopFiring(ActorAnimator anim)
        {
            TailSegment.SetActive(false);
            Gun.StopFiring();
        }

        /// <summary>
        /// Animation event ending the attack: the cooldown resets, and it either runs after the
        /// target or idles.
        /// </summary>
        private void OnAttackFinished(ActorAnimator anim)
        {
            _sinceLastAttack = 0.0f;
            if (_target != null)
            {
                CallSetState(ActorState.Chasing);
                CallChangeAnimation("run", false);
            }
            else
            {
                CallSetState(ActorState.Idle);
                CallChangeAnimation("idle", false);
            }
        }

        /// <summary>
        /// Angle in degrees from the gun's spawn point to the target, wrapped into 0–360 by
        /// Mathf.Repeat. A target straight below gives atan2(-1, 0) = -90, returned as 270. With no
        /// target the result is 0.
        /// </summary>
        private float GetAttackAngle()
        {
            if (_target == null)
                return 0;
            var diff = _target.transform.position - Gun.SpawnPoint.transform.position;
            diff.Normalize();
            var mathAngle = Mathf.Atan2(diff.y, diff.x);
            mathAngle *= 180 / (float) System.Math.PI;
            mathAngle = Mathf.Repeat(mathAngle, 360);
            return mathAngle;
        }

        private void CallSetGunAngle(float angle)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                    Rpc("SetGunAngle", SendOptions.All, new object[] {angle});
            }
            else
                SetGunAngle(angle);
        }

        [ServerRpc]
        private void SetGunAngle(float angle)
        {
            Gun.SetAngle(angle);
        }

        private void OnAnimationComplete(ActorAnimator anim)
        {
        }

        /// <summary>
        /// The movement sound loops in Attacking, Chasing and Fleeing and stops in every other
        /// state.
        /// </summary>
        protected override void OnStateChange(int state)
        {
            base.OnStateChange(state);
            var actorState = (ActorState) state;
            switch (actorState)
            {
                case ActorState.Attacking:
                case ActorState.Chasing:
                case ActorState.Fleeing:
                    MoveSound.PlayLoop();
                    break;
                case ActorState.Idle:
                    MoveSound.StopLoop();
                    break;
                default:
                    MoveSound.StopLoop();
                    break;
            }
        }
    }
}
