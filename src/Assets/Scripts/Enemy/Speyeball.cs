/*
 * Drives a ranged enemy that fires webs and breaks into five smaller enemies when it dies. In
 * Chasing it walks toward the target. Once _sinceLastAttack reaches AttackTime and a path exists,
 * it stores the fire direction, plays shoot and enters Firing, where it stands still. ShootWeb
 * spawns the web along the stored direction, and OnFinishedShooting returns to Chasing or Idle.
 * OnDeath places each JrPrefab instance on this enemy's layer and zone group, knocks it back and
 * gives it aggro on the current target.
 */
using Auditory;
using Alsatix.Networking;
using System;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class Speyeball : Enemy
    {
        public GameObject JrPrefab;

        public string WebFireSFX;
        public GameObject WebPrefab;
        public Transform WebSpawn;

        private Vector2 _fireDir;

        protected override void Start()
        {
            base.Start();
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
                case ActorState.Firing:
                    HandleFiring();
                    break;
            }
        }

        private void HandleFiring()
        {
            FreezeMovement();
        }

        protected void HandleMovement()
        {
            if (IsDead)
                return;
            if (_target != null)
            {
                _direction = DirectionTowardsTarget();
                UpdatePosition(_direction, GetSpeed());
                UpdateFacing(_direction.x, _direction.y);
                UpdateAnimation(_direction);

                // The timer advances only here, while chasing with a target; knockback and firing
                // add nothing to it.
                _sinceLastAttack += Time.deltaTime;
                if(_sinceLastAttack >= AttackTime && HasPathToTarget())
                {
                    // The overshoot is kept here, but OnFinishedShooting sets the timer to 0 once
                    // the shot ends.
                    _sinceLastAttack -= AttackTime;
                    StartWebAttack();
                }
            }
            else if (_state != ActorState.Idle)
            {
                _state = ActorState.Idle;
                CallChangeAnimation("idle", false);
            }
        }

        private void StartWebAttack()
        {
            // Only the angle of this unnormalized offset matters when the web is fired.
            CallSetFireDirection(_target.transform.position - this.transform.position);

            CallChangeAnimation("shoot", false);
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

        private void ShootWeb(ActorAnimator anim)
        {
            SoundEffect se = Catalog<SoundEffect>.GetEntryByName(WebFireSFX);
            se.Play(GetComponent<AudioSource>());

            // Atan2 returns radians, which are converted to degrees; a direction of (-1, 0) gives
            // 180°, which points the web along -X.
            float angle = Mathf.Atan2(_fireDir.y, _fireDir.x) * 180f / Mathf.PI;
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);

            GameObject bullet = Instantiate(WebPrefab, WebSpawn.position, rotation);
            bullet.SetLayer(LayerMask.NameToLayer("projectile"), gameObject.layer);
            // The web ignores collisions with this enemy's own collider.
            Physics.IgnoreCollision(bullet.GetComponent<Collider>(), GetComponent<Collider>());

            // Only the map layer and spawn parent are set here; no ShotBy or damage modifier is
            // assigned.
            Bullet b = bullet.GetComponent<Bullet>();
            b.SetMapLayer(gameObject.layer);
            b.SetParentForSpawns(Zone.ToTag(gameObject.layer) + "_enemies");
        }

        private void OnFinishedShooting(ActorAnimator anim)
        {
            // Only the responsible instance leaves Firing; any other instance keeps its state.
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

        protected override void OnAnimationChange(string newAnimation)
        {
        }

        protected override void OnDeath()
        {
            base.OnDeath();
            // Each of the five juniors starts 0.5 units from the centre at a random angle, because
            // the random point is normalized to length 1 before scaling.
            for(int i = 0; i < 5; i++)
            {
                Vector3 pos = transform.position + (Vector3)(0.5f * UnityEngine.Random.insideUnitCircle.normalized);
                GameObject jr;
                if(NetworkManager.IsNetworkedGame)
                {
                    // Networked games create the junior through NetworkManager.Instantiate with
                    // unit scale; otherwise a local Instantiate is used.
                    jr = NetworkManager.Instantiate(JrPrefab, pos, Quaternion.identity, Vector3.one);
                }
                else
                {
                    jr = Instantiate(JrPrefab, pos, Quaternion.identity);
                }
                Enemy enemy = jr.GetComponent<Enemy>();
                // The junior is moved onto this enemy's map layer and parented under the zone's
                // _enemies group, the same name built for bullet spawns.
                enemy.CallSetLayerRecursively(gameObject.layer);
                enemy.CallSetParent(Zone.ToTag(gameObject.layer) + "_enemies");
                // The junior's own spawn point is passed as the knockback origin, with strength
                // 20.
                enemy.CallKnockback(pos, 20f);
                // Juniors get 100 aggro on the current target, with the flag set to true; with no
                // target they get none.
                if (_target != null)
                    enemy.AddToAggro(_target, 100, true);
            }
        }
    }
}
