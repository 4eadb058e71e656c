/*
 * An enemy that patrols in the four cardinal directions of the XY plane, picking a new unblocked
 * direction on a timer. While patrolling it scans the same four lines each frame, and on seeing a
 * player stops and fires a burst of FireCount bullets that way. Direction changes and shots go
 * through RPCs in a networked game and are applied locally otherwise. A shot is split in two:
 * FireBullet stores the angle and starts the "fire" animation, and OnShouldFire spawns the bullet
 * with that stored angle.
 */
using UnityEngine;
using System.Collections.Generic;
using Auditory;
using BetterTags;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    public class Snaknubis : Enemy
    {
        /// <summary>
        /// The order of the first four values sets the scan order in CheckTargetActive, which casts
        /// its loop index 0..3 to this type, and None is -1 so it still fits in the sbyte sent over
        /// RPC.
        /// </summary>
        private enum PatrolDirection {East, West, North, South, None = -1};

        /// <summary>
        /// Starts as None, which maps to a zero vector, so the enemy stands still until its first
        /// direction change.
        /// </summary>
        private PatrolDirection _patrolDirection = PatrolDirection.None;
        private readonly List<PatrolDirection> _directions = new List<PatrolDirection>(4);

        public GameObject BulletPrefab;
        public Transform BulletSpawn;
        public float DirectionChangeTime;
        public int FireCount;
        public float FireRate;
        public string FireSFX;

        /// <summary>
        /// Reused box-cast buffer, so IsClear sees at most 20 hits per probe.
        /// </summary>
        private readonly RaycastHit[] _castCheckResults = new RaycastHit[20];

        private int _fireCount;
        private float _sinceLastDirectionChange;
        private float _sinceLastFire;
        private PatrolDirection _attackDir;
        private float _fireAngle;

        protected override void Start() {
            base.Start();
            CallSetState (ActorState.Patrolling);
            // A random head start in [0, DirectionChangeTime) keeps several of these enemies from
            // turning on the same frame.
            _sinceLastDirectionChange = Random.Range (0, DirectionChangeTime);
        }

        protected override void UpdateForState() {
            switch (_state) {
                case ActorState.Patrolling:
                    DoPatrol();
                    CheckTargetActive();
                    break;
                case ActorState.Firing:
                    DoFire();
                    break;
                case ActorState.Knockback:
                    HandleKnockback();
                    break;
            }
        }

        protected override void OnKnockbackComplete () {
            CallSetState (ActorState.Patrolling);
        }

        private void DoPatrol() {
            PickDirectionIfNeeded();
            _direction = GetDirectionVector(_patrolDirection);
            UpdatePosition(_direction, GetSpeed());
            UpdateFacing(_direction.x, _direction.y);
            UpdateAnimation(_direction);
        }

        private void PickDirectionIfNeeded() {
            _sinceLastDirectionChange += Time.deltaTime;
            if (_sinceLastDirectionChange >= DirectionChangeTime) {
                // Subtracting instead of zeroing keeps the leftover time: with DirectionChangeTime
                // 2 and an accumulated 2.03, the next change comes after another 1.97 seconds.
                _sinceLastDirectionChange -= DirectionChangeTime;
                CallSetDirection (PickNewDirection ());
            }
        }

        private void CallSetDirection(PatrolDirection dir) {
            if (NetworkManager.IsNetworkedGame) { Rpc ("SetDirection", SendOptions.All, (sbyte)dir); }
            else { SetDirection ((sbyte)dir); }
        }

        [OwnerRpc]
        private void SetDirection(sbyte dir) {
            _patrolDirection = (PatrolDirection)dir;
        }

        /// <summary>
        /// Tries the four directions in random order and drops each blocked one from the reusable
        /// list, so each is probed at most once; None is returned when all four are blocked, and
        /// the enemy then waits out another interval in place.
        /// </summary>
        private PatrolDirection PickNewDirection()
        {
            _directions.Clear();
            _directions.Add(PatrolDirection.North);
            _directions.Add(PatrolDirection.South);
            _directions.Add(PatrolDirection.East);
            _directions.Add(PatrolDirection.West);
            while (_directions.Count > 0) {
                PatrolDirection toCheck = _directions[Random.Range(0, _directions.Count)];
                if (IsClear(toCheck)) {
                    return toCheck;
                } else {
                    _directions.Remove(toCheck);
                }
            }
            return PatrolDirection.None;
        }

        private bool IsClear(PatrolDirection toCheck) {
            // The probe starts 0.75 units above the position and travels 1 unit.
            Ray probe = new Ray(transform.position + new Vector3(0, 0.75f, 0), GetDirectionVector(toCheck));
            // Same two-layer mask that GetLayerMask builds.
            int mask = 1 << gameObject.layer;
            mask |= 1 << ((gameObject.layer + 5) % 32);
            Vector3 halfDimensions = new Vector3(0.69f, 1.4f, 0.10f);
            int results = Physics.BoxCastNonAlloc(probe.origin, halfDimensions / 2, probe.direction,
                _castCheckResults, Quaternion.identity, 1, mask, QueryTriggerInteraction.Ignore);
            DDraw.DrawBox(probe.GetPoint(1), halfDimensions, Color.cyan, 1f);
            if (results == 0) { return true; }
            for (int i = 0; i < results; i++) {
                RaycastHit rh = _castCheckResults[i];
                GameObject other = rh.collider.gameObject;
                // Walls and props block a direction at any distance within the cast.
                if (other.HasTag("wall") || other.HasTag ("prop")) { return false; }
                // A hit at distance close to 0 means the other enemy already overlaps the start of
                // the cast; enemies further along the path do not block.
                if (other != gameObject && other.HasTag("enemy") && MMath.Approx (rh.distance, 0f, 0.001f)) { return false; }
            }
            return true;
        }

        private Vector3 GetDirectionVector(PatrolDirection dir) {
            switch (dir) {
                case PatrolDirection.North: return new Vector3(0, 1, 0);
                case PatrolDirection.South: return new Vector3(0, -1, 0);
                case PatrolDirection.East: return new Vector3(1, 0, 0);
                case PatrolDirection.West: return new Vector3(-1, 0, 0);
                case PatrolDirection.None: return new Vector3(0, 0, 0);
            }
            return new Vector3(0, 0, 0);
        }

        /// <summary>
        /// While firing, each finished shot animation drops back to "idle" until the next shot.
        /// </summary>
        private void OnAnimationComplete(ActorAnimator animator) {
            switch (_state) {
                case ActorState.Firing:
                    CallChangeAnimation ("idle");
                    break;
            }
        }

        private void StartFiring() {
            _fireCount = 0;
            // With the timer at 0, the first shot comes one full FireRate after the burst starts.
            _sinceLastFire = 0;
            FreezeMovement();
            CallSetState(ActorState.Firing);
            CallChangeAnimation("idle");
        }

        private void DoFire() {
            // Once the burst is spent the enemy rescans every frame: a player still in line starts
            // a new burst, otherwise CheckTargetActive returns it to patrolling.
            if (_fireCount == FireCount) {
                CheckTargetActive ();
                return;
            }
            FreezeMovement();
            _sinceLastFire += Time.deltaTime;
            if (_sinceLastFire >= FireRate) {
                // Subtracting keeps an even cadence when a frame overshoots FireRate.
                _sinceLastFire -= FireRate;
                CallFireBullet();
            }
        }

        private void CallFireBullet() {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                    // Only the peer responsible for this object sends the shot, so each shot is
                    // sent once and not once per peer.
                    Rpc ("FireBullet", SendOptions.All, GetFireAngle(_attackDir));
                }
            } else {
                FireBullet (GetFireAngle(_attackDir));
            }
            // Counted whether or not this peer sent the shot.
            _fireCount++;
        }

        /// <summary>
        /// Degrees about Z, counterclockwise from +X, matching the vectors from GetDirectionVector;
        /// anything else, including None, falls back to 0.
        /// </summary>
        private float GetFireAngle(PatrolDirection dir) {
            switch (dir) {
                case PatrolDirection.East: return 0;
                case PatrolDirection.North: return 90;
                case PatrolDirection.West: return 180;
                case PatrolDirection.South: return 270;
            }
            return 0;
        }

        [ServerRpc]
        private void FireBullet(float angle) {
            CallChangeAnimation("fire");
            // Facing uses _patrolDirection, which CheckTargetActive has already set to the attack
            // direction via CallSetDirection.
            Vector3 dir = GetDirectionVector(_patrolDirection);
            _fireAngle = angle;
            UpdateFacing(dir.x, dir.y);
        }

        private void OnShouldFire(ActorAnimator anim) {
            SoundEffect snd = Catalog<SoundEffect>.GetEntryByName(FireSFX);
            snd.Play(GetComponent<AudioSource>());

            Quaternion quat = Quaternion.Euler (0, 0, _fireAngle);

            GameObject bullet = Instantiate(BulletPrefab, BulletSpawn.position, quat);
            bullet.SetLayer (LayerMask.NameToLayer ("projectile"), gameObject.layer);
            Bullet b = bullet.GetComponent<Bullet>();
            // The damage modifier grows with the loop count: with _loopCount 2 it is 3.
            if (b != null) { b.SetMapLayer(gameObject.layer); b.SetDamageModifier (1 + _loopCount); }
            // Keeps the new bullet from colliding with the enemy that fired it.
            Physics.IgnoreCollision (bullet.GetComponent<Collider> (), GetComponent<Collider> ());
        }

        private void CheckTargetActive()
        {
            if (!ShouldScan()) { return; }

            // Checks East, West, North, South in that order, and the first direction with a
            // visible player wins.
            for (int i = 0; i < 4; i++) {
                Vector3 dir = GetDirectionVector((PatrolDirection)i);
                Ray probe = new Ray (BulletSpawn.transform.position, dir);
                RaycastHit[] results = Physics.RaycastAll (probe, ViewRange, GetLayerMask(gameObject.layer));
                if (results.Length == 0) { continue; }
                // RaycastAll returns hits in no set order, so they are sorted nearest first before
                // line of sight is checked.
                System.Array.Sort(results, (a, b) => { return a.distance.CompareTo(b.distance); });
                for (int j = 0; j < results.Length; j++) {
                    RaycastHit rh = results[j];
                    if (IsPlayer(rh)) {
                        _attackDir = (PatrolDirection)i;
                        CallSetDirection(_attackDir);
                        FreezeMovement();
                        StartFiring();
                        return;
                    } else if (IsWall(rh)) {
                        break;
                    }
                }
            }
            // Reached with no player seen: a Firing enemy whose burst is spent goes back to
            // patrolling and plays the run animation.
            if (_state != ActorState.Patrolling) {
                CallSetState(ActorState.Patrolling);
                CallChangeAnimation ("run");
            }
        }

        private int GetLayerMask(int layer) {
            // Sets bits for the given layer and for the layer five above it, wrapping at 32: layer
            // 8 gives bits 8 and 13, and layer 30 gives bits 30 and 3.
            int mask = (1 << layer);
            mask |= 1 << ((layer + 5) % 32);
            return mask;
        }

        private bool IsWall(RaycastHit rh) {
            return rh.collider.gameObject.HasTag ("wall");
        }

        private bool IsPlayer(RaycastHit rh) {
            return rh.collider.gameObject.HasTag ("player");
        }

        protected override void OnStateChange (int state)
        {
            switch ((ActorState)state) {
                case ActorState.Firing:
                    Vector3 dir = GetDirectionVector (_patrolDirection);
                    UpdateFacing (dir.x, dir.y);
                    break;
            }
        }

        protected override void OnCollisionEnter (Collision c) {
            base.OnCollisionEnter (c);
            // Only the responsible peer reacts, and its direction change reaches the others
            // through CallSetDirection.
            if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                if (c.gameObject.GetComponent<Bullet>() == null) {
                    CallSetDirection(PatrolDirection.None);
                    FreezeMovement();
                    // Resetting the timer makes the enemy stand still for a full
                    // DirectionChangeTime before it picks a new direction.
                    _sinceLastDirectionChange = 0;
                }
            }
        }
    }
}
