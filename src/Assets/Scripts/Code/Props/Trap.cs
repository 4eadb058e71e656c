/*
 * Periodic area trap that fires on a schedule kept in network server time and damages players
 * inside its sphere once per activation. Start picks a random phase, and the responsible peer
 * broadcasts the first trigger time. While the trap is idle, Update checks the clock. On
 * activation the trap plays its active animation and damages anyone already inside, then hits
 * newcomers through trigger events until the animation completes and it returns to idle.
 */
using System.Collections.Generic;
using BetterTags;
using Alsatix.Monocles;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
    public class Trap : MonocleBehavior {
        protected Collider _collider;
        private List<Collider> _seen;
        private float _sinceLastTrigger;
        private float _sphereRadius;
        private TrapState _state;
        public string ActiveAnimation;
        public SpriteAnimator Animator;
        public float BetweenTriggerTime;
        public int Damage;
        public string IdleAnimation;
        public float Knockback;
        /// <summary>
        /// Absolute server time, in milliseconds, at which the next activation is due.
        /// </summary>
        public long NextTriggerTime;

        public override void Awake() {
            base.Awake();
            _collider = GetComponent<Collider>();
        }

        protected override void Start() {
            base.Start();

            _state = TrapState.Idle;

            // This assumes that the collider is a sphere collider and nothing else.
            var c = _collider as SphereCollider;
            _sphereRadius = c.radius;

            _seen = new List<Collider>();

            // Gives each trap a random phase within one period, so traps with the same period
            // don't all fire at the same instant.
            CallSetInitialDelay(Random.Range(0, BetweenTriggerTime));
        }

        private void CallSetInitialDelay(float time) {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("SetDelay", SendOptions.All, time, NetworkManager.ServerTime);
                }
            } else {
                SetDelay(time, NetworkManager.ServerTime);
            }
        }

        [OwnerRpc]
        private void SetDelay(float time, long atOwnerTime) {
            // The first trigger comes one period minus the random phase after the owner's time.
            // With BetweenTriggerTime 4 and time 1.5, it falls 2500 ms later.
            NextTriggerTime = atOwnerTime + (long) ((BetweenTriggerTime - time) * 1000);
        }

        private void Update() {
            switch (_state) {
                case TrapState.Idle:
                    CheckForActivation();
                    break;
                case TrapState.Active:
                    break;
            }
        }

        private void ActivateTrigger(SpriteAnimator anim) {
            _collider.enabled = true;
        }

        private void DeactivateTrigger(SpriteAnimator anim) {
            _collider.enabled = false;
        }

        private void CheckForActivation() {
            var shouldActivate = false;
            long time = NetworkManager.ServerTime;
            // Steps the schedule forward one period at a time until it lies in the future, firing
            // only once even if several periods passed. With the trigger at 10000, a 4 s period
            // and the clock at 18500, it moves to 14000, then 18000, then 22000, and activates
            // once.
            while (time >= NextTriggerTime) {
                NextTriggerTime += (long) (BetweenTriggerTime * 1000);
                shouldActivate = true;
            }

            if (shouldActivate) {
                ActivateTrap();
            }
        }

        private void ActivateTrap() {
            // Clearing the seen list lets every collider be hit again in this activation.
            _seen.Clear();

            _state = TrapState.Active;
            Animator.PlaySpecificAnimation(ActiveAnimation);

            // We do this because triggerenter won't run if an object is already 
            // inside the trap when it activates.
            CheckForInitialCollisions();
        }

        /// <summary>
        /// Returning to Idle resumes the schedule checks, and periods that elapsed while active are
        /// skipped by the catch-up loop.
        /// </summary>
        private void OnAnimationComplete(SpriteAnimator anim) {
            Animator.PlaySpecificAnimation(IdleAnimation);
            _state = TrapState.Idle;
        }

        private void OnTriggerEnter(Collider c) {
            HitIfDestroyable(c);
        }

        /// <summary>
        /// Forgetting a collider on exit means one that leaves and re-enters during the same
        /// activation is hit again.
        /// </summary>
        private void OnTriggerExit(Collider c) {
            _seen.Remove(c);
        }

        private void CheckForInitialCollisions() {
            // The overlap check looks only at this trap's own layer and uses the sphere radius
            // stored at Start.
            Collider[] hits = Physics.OverlapSphere(transform.position, _sphereRadius, (1 << gameObject.layer));

            foreach (Collider c in hits) {
                HitIfDestroyable(c);
            }
        }

        /// <summary>
        /// Every collider seen, player or not, is recorded, so each is handled at most once per
        /// activation. Only player-tagged objects take damage, and they must carry a Destroyable.
        /// </summary>
        private void HitIfDestroyable(Collider c) {
            if (_seen.Contains(c)) {
                return;
            }

            if (c.gameObject.HasTag("player")) {
                var dest = c.GetComponent<Destroyable>();
                var hit = new HitData();
                hit.Attacker = gameObject;
                hit.Damage = Damage;
                hit.Knockback = Knockback;
                hit.Location = transform.position;

                dest.TakeDamage(hit);
            }

            _seen.Add(c);
        }
    }
}
