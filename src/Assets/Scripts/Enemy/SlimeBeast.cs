/*
 * Drives a ranged enemy that stops to fire slime bullets and caps how many of its spawns may exist
 * at once. While Chasing or in Knockback, UpdateAttackTime counts toward AttackTime. It starts an
 * attack only if fewer than MaxSpawns tracked objects survive and a path to the target exists. An
 * attack stores the fire direction, plays shoot and switches to Firing, where the enemy holds
 * still. ShootSlime builds the bullet from the stored direction, and OnFinishedShooting returns to
 * Chasing or Idle.
 */
using Auditory;
using Alsatix.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class SlimeBeast : Enemy
    {
        public Transform BulletSpawn;
        public string FireSFX;
        public int MaxSpawns;
        public GameObject SlimeBulletPrefab;

        private Vector2 _fireDir;
        /// <summary>
        /// Holds the objects reported through OnSpawnedElement; destroyed Unity objects compare
        /// equal to null, so CullSpawnedList drops them.
        /// </summary>
        private List<GameObject> _spawned;

        protected override void Start() 
        {
            base.Start();
            _spawned = new List<GameObject>();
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
                    UpdateAttackTime();
                    break;
                case ActorState.Knockback:
                    HandleKnockback();
                    UpdateAttackTime();
                    break;
                case ActorState.Firing:
                    HandleFiring();
                    break;
            }
        }

        private void OnSpawnedElement(GameObject spawned)
        {
            _spawned.Add(spawned);
            CullSpawnedList();
        }

        private void CullSpawnedList()
        {
            _spawned.RemoveAll(s => s == null);
        }

        private void UpdateAttackTime()
        {
            _sinceLastAttack += Time.deltaTime;
            CullSpawnedList();
            // Culling just before this check frees the slot of each destroyed spawn. While the cap
            // blocks an attack the timer keeps growing, so the attack fires on the first frame a
            // slot opens.
            if(_sinceLastAttack >= AttackTime && _spawned.Count < MaxSpawns && HasPathToTarget())
            {
                // Subtracting keeps the overshoot: AttackTime 2 with 2.3 s elapsed leaves 0.3.
                // OnFinishedShooting later sets the timer to 0.
                _sinceLastAttack -= AttackTime;
                StartSlimeAttack();
            }
        }

        private void HandleFiring()
        {
            UpdatePosition(Vector2.zero, 0f);
        }

        protected void HandleMovement()
        {
            if (IsDead)
                return;
            LookForTarget();
            if (_target != null)
            {
                _direction = DirectionTowardsTarget();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);
            }
            else if (_state != ActorState.Idle)
            {
                _direction = Vector3.zero;
                _state = ActorState.Idle;
                CallChangeAnimation("idle", false);
            }
        }

        private void StartSlimeAttack()
        {
            // The direction is the raw, unnormalized offset to the target; only its angle is used
            // when firing.
            CallSetFireDirection(_target.transform.position - this.transform.position);

            CallChangeAnimation("shoot", false);
            // State is set directly here, not through CallSetState.
            _state = ActorState.Firing;
        }

        private void CallSetFireDirection(Vector2 dir)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                Rpc("SetFireDirection", SendOptions.All, new object[] { dir.x, dir.y });
            }
            else
            {
                SetFireDirection(dir.x, dir.y);
            }
        }

        [ServerRpc]
        private void SetFireDirection(float x, float y)
        {
            _fireDir = new Vector2(x, y);
        }

        private void ShootSlime(ActorAnimator anim)
        {
            SoundEffect se = Catalog<SoundEffect>.GetEntryByName(FireSFX);
            se.Play(GetComponent<AudioSource>());

            // Atan2 returns radians, which are converted to degrees for a Z rotation; a direction
            // of (0, 1) gives 90°.
            float angle = Mathf.Atan2(_fireDir.y, _fireDir.x) * 180f / Mathf.PI;
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);

            GameObject bullet = Instantiate(SlimeBulletPrefab, BulletSpawn.position, rotation);
            bullet.SetLayer(LayerMask.NameToLayer("projectile"), gameObject.layer);

            Bullet b = bullet.GetComponent<Bullet>();
            b.SetParentForSpawns(Zone.ToTag(gameObject.layer) + "_enemies");
            b.ShotBy = gameObject;
            b.SetMapLayer(gameObject.layer);
            // Bullet damage is scaled by 1 + _loopCount.
            b.SetDamageModifier(1 + _loopCount);

            // Ignoring collisions between the bullet and this enemy stops the bullet from striking
            // its shooter as it leaves BulletSpawn.
            Physics.IgnoreCollision(bullet.GetComponent<Collider>(), GetComponent<Collider>());
        }

        private void OnFinishedShooting(ActorAnimator anim)
        {
            // Only the responsible instance resets the timer and picks the next state.
            if (!NetworkManager.ResponsibleForObject(NetworkObj))
                return;
            _sinceLastAttack = 0f;
            if (_target != null)
            {
                _state = ActorState.Chasing;
            }
            else
            {
                _state = ActorState.Idle;
            }
        }

        /// <summary>
        /// The override is empty, so the base OnAnimationChange does not run for this enemy.
        /// </summary>
        protected override void OnAnimationChange(string newAnimation)
        {
        }
    }
}
