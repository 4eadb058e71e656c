/*
 * Drives an enemy tied to its spawn point. Start records that point as LeashLocation, Idle walks
 * back to it, and while chasing it returns there once it strays more than LeashRange away. A timer
 * in the chase path switches it to Attacking, where a coroutine plays the attack animation
 * AttacksPerSequence times while movement stays frozen. Each smash, reported through OnSmash,
 * spawns a ring of wave projectiles from both hands on the peer responsible for the object. Walk
 * particles run while chasing and stop when it goes idle.
 */
using System;
using System.Collections;
using Auditory;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class SandPharaoh : Enemy
    {
        /// <summary>
        /// True while DoAttackSequence runs. It keeps the coroutine from starting twice and keeps
        /// network data being written.
        /// </summary>
        private bool _attacking;
        /// <summary>
        /// Set when the leash range is exceeded; cleared only once within 1 unit of LeashLocation.
        /// </summary>
        private bool _leashing;
        public int AttacksPerSequence;
        public float LeashRange = 6.0f;
        public ParticleSystem[] HandParticles;
        public Transform[] Hands;

        public Vector3 LeashLocation;
        public String SlamSFX;
        public int SpawnsPerHand;
        public ParticleSystem WalkParticles;
        public GameObject WavePrefab;
        public String WaveSFX;

        protected override void Start()
        {
            base.Start();
            LeashLocation = transform.position;
        }

        protected override void UpdateForState()
        {
            switch (_state)
            {
                case ActorState.Idle:
                    UpdateIdle();
                    break;
                case ActorState.Chasing:
                    UpdateChasing();
                    break;
                case ActorState.Knockback:
                    HandleKnockback();
                    break;
                case ActorState.Attacking:
                    UpdateAttacking();
                    break;
            }
        }

        protected override bool ShouldWriteNetworkData()
        {
            return _attacking || base.ShouldWriteNetworkData();
        }

        /// <summary>
        /// Looks for a target while walking back toward LeashLocation, stopping once within 1 unit
        /// of it.
        /// </summary>
        private void UpdateIdle()
        {
            LookForTarget();
            var targetVector = LeashLocation - transform.position;
            var mag = targetVector.magnitude;
            if (mag > 1f)
            {
                _direction = targetVector;
                UpdatePosition(targetVector.normalized, GetSpeed());
            }
            else
            {
                FreezeMovement();
            }
        }

        private void UpdateChasing()
        {
            LookForTarget();
            HandleMovement();
            if (!WalkParticles.isPlaying)
                CallShowWalkParticles(true);
        }

        /// <summary>
        /// Starts the sequence coroutine on the first Attacking frame only; the coroutine itself
        /// clears _attacking when done.
        /// </summary>
        private void UpdateAttacking()
        {
            if (!_attacking)
            {
                _attacking = true;
                StartCoroutine(DoAttackSequence());
            }

            FreezeMovement();
        }

        /// <summary>
        /// The attack timer is checked first, so a frame that starts an attack moves nothing. The
        /// leash has hysteresis: with LeashRange 6, straying to 6.1 sets _leashing, and the target
        /// is ignored until the pharaoh is back within 1 unit. On that frame _leashing clears and
        /// chasing resumes immediately.
        /// </summary>
        private void HandleMovement()
        {
            if (IsDead)
                return;
            if (CheckForAttack())
                return;
            var targetVector = LeashLocation - transform.position;
            if (_leashing)
            {
                if (targetVector.magnitude < 1f)
                {
                    _leashing = false;
                }
                else
                {
                    _direction = targetVector.normalized;
                    UpdatePosition(_direction, GetSpeed());
                    UpdateFacing(_direction.x, _direction.y);
                    UpdateAnimation(_direction);
                    return;
                }
            }
            else if (targetVector.magnitude > LeashRange)
            {
                _leashing = true;
                _direction = targetVector.normalized;
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);
                return;
            }
            
            if (_target != null)
            {
                _direction = DirectionTowardsTarget();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);
            }
            else if (_state != ActorState.Idle)
            {
                _state = ActorState.Idle;
                CallShowWalkParticles(false);
                CallChangeAnimation("idle", false);
                _direction = Vector3.zero;
            }
        }

        public void CallShowWalkParticles(bool shouldShow)
        {
            // In a networked game only the responsible peer broadcasts the change; offline it
            // applies directly.
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                    Rpc("ShowWalkParticles", SendOptions.All, new object[] {shouldShow});
            }
            else
                ShowWalkParticles(shouldShow);
        }

        [ServerRpc]
        private void ShowWalkParticles(bool shouldShow)
        {
            if (shouldShow)
                WalkParticles.Play();
            else
                WalkParticles.Stop();
        }

        /// <summary>
        /// Subtracting AttackTime keeps the overshoot, though DoAttackSequence zeroes the timer
        /// when the sequence ends.
        /// </summary>
        private bool CheckForAttack()
        {
            _sinceLastAttack += Time.deltaTime;
            if (_sinceLastAttack >= AttackTime)
            {
                DoAttack();
                _sinceLastAttack -= AttackTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each pass restarts the attack animation and waits a fixed 1.05 seconds, so a sequence
        /// lasts AttacksPerSequence × 1.05 s; with 3 that is 3.15 s. Afterwards it looks for a
        /// target again and picks Chasing with a fresh direction, or Idle.
        /// </summary>
        private IEnumerator DoAttackSequence()
        {
            for (var i = 0; i < AttacksPerSequence; i++)
            {
                CallChangeAnimation("attack", false);
                yield return new WaitForSeconds(1.05f);
            }

            _sinceLastAttack = 0.0f;
            _attacking = false;
            LookForTarget();
            if (_target != null)
            {
                CallSetState(ActorState.Chasing);
                _direction = (_target.transform.position - transform.position).normalized;
            }
            else
            {
                CallSetState(ActorState.Idle);
                _direction = Vector3.zero;
            }
        }

        private void DoAttack()
        {
            CallSetState(ActorState.Attacking);
        }

        /// <summary>
        /// The slam sound plays wherever this runs, but only the responsible peer spawns waves. It
        /// spawns one set per hand index, 0 and 1, so Hands and HandParticles need two entries.
        /// </summary>
        private void OnSmash(ActorAnimator anim)
        {
            this.PlaySFX(SlamSFX, null);
            if (NetworkManager.ResponsibleForObject(NetworkObj))
            {
                CallSpawnWave(0);
                CallSpawnWave(1);
            }
        }

        private void CallSpawnWave(int handIdx)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                    Rpc("SpawnWave", SendOptions.All, new object[] {handIdx});
            }
            else
                SpawnWave(handIdx);
        }

        [ServerRpc]
        private void SpawnWave(int handIdx)
        {
            var angleStep = 360f / SpawnsPerHand;
            var position = Hands[handIdx].position;
            for (var i = 0; i < SpawnsPerHand; i++)
            {
                var angle = i * angleStep + handIdx * angleStep / 2f;
                var rotation = Quaternion.Euler(0, 0, angle);
                var bullObj = Instantiate(WavePrefab, position, rotation);
                bullObj.SetLayer(LayerMask.NameToLayer("projectile"), gameObject.layer, true);
                var bul = bullObj.GetComponent<Bullet>();
                if (bul != null)
                {
                    bul.SetMapLayer(gameObject.layer);
                    bul.SetDamageModifier(1 + _loopCount);
                }

                Physics.IgnoreCollision(bullObj.GetComponent<Collider>(), GetComponent<Collider>());
            }

            // The sound and a burst of 30 particles at that hand play once per call, after all its
            // projectiles exist.
            PlaySFXAtPosition(WaveSFX, position, 1f);
            HandParticles[handIdx].Emit(30);
        }

        private void OnAnimationComplete(ActorAnimator anim)
        {
        }
    }
}
