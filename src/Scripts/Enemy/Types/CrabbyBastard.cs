/*
 * Drives a boss enemy through idle, chase, attack, dash and knockback states, with UpdateForState
 * dispatching on _state each frame. On first sighting of a target it screeches, switches to boss
 * music and shows the boss health bar. While chasing it walks at the target, and each time its
 * attack timer reaches the current health band's AttackTime it either dashes upward (when below y
 * 13) or runs a claw or bullet-pattern attack picked by that band's settings. Claw and bullet
 * attacks are coroutines reached through Call* wrappers. In a networked game only the peer
 * responsible for the object sends an RPC to all peers; offline the coroutine starts directly.
 * Each attack ends by returning to Chasing or Idle, and death restores the previous music track.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Auditory;
using BetterTags;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class CrabbyBastard : Enemy
    {
        /// <summary>
        /// Seconds spent in the current dash; zeroed when a dash starts and again when it ends.
        /// </summary>
        private float _dashTime;
        /// <summary>
        /// Player components gathered by AllPlayersAbove on its first call and reused afterwards;
        /// null until then.
        /// </summary>
        private List<Player> _playerCache;
        /// <summary>
        /// Health-band attack settings, searched in list order by GetSettings; each entry is
        /// initialised once in Start after the base setup.
        /// </summary>
        public List<CrabbyAttackSettings> AttackSettings;
        public AudioClip BossMusic;
        /// <summary>
        /// Indexed by StartBulletWaveAttack as 0 for wave, 1 for spray and 2 for radial, so it
        /// needs at least three entries.
        /// </summary>
        public List<BulletAttack> BulletAttacks;
        public string BulletFireSFX;
        public GameObject BulletPrefab;
        public Transform BulletSpawnTransform;
        public string ClawFireSFX;
        public GameObject[] ColliderSetDash;
        public GameObject[] ColliderSetStandard;
        public string DashSFX;
        public float DashSpeed;
        public float DashTime;
        public ActorTrailEffect DashTrail;
        public Transform LeftClawFirePoint;
        public GameObject LeftClawPrefab;
        public AudioSource MainSFXSource;
        public Transform RightClawFirePoint;
        public GameObject RightClawPrefab;
        public string ScreechSFX;
        public SoundEffectPlayer WalkSound;

        /// <summary>
        /// Dashing swaps in DashSpeed for the base speed, and UpdateDashing moves by whatever this
        /// returns.
        /// </summary>
        public override float GetSpeed()
        {
            if (_state == ActorState.Dashing)
                return DashSpeed;
            return base.GetSpeed();
        }

        protected override void Start()
        {
            base.Start();
            foreach (CrabbyAttackSettings setting in AttackSettings)
                setting.Init();
        }

        protected override void UpdateForState()
        {
            switch (_state)
            {
                case ActorState.Idle:
                    UpdateIdle();
                    break;
                case ActorState.Chasing:
                    LookForTarget();
                    HandleMovement();
                    break;
                case ActorState.Knockback:
                    HandleKnockback();
                    break;
                case ActorState.Attacking:
                    FreezeMovement();
                    break;
                case ActorState.Dashing:
                    UpdateDashing();
                    break;
            }
        }

        /// <summary>
        /// Moves straight along +y each frame and adds the frame time to _dashTime. Once that
        /// reaches DashTime, the crab returns to Chasing or Idle and screeches. With DashTime 1.5
        /// and 0.5-second frames, the third frame reaches 1.5 and ends the dash.
        /// </summary>
        private void UpdateDashing()
        {
            _direction = new Vector3(0, 1, 0);
            UpdatePosition(_direction, GetSpeed());
            UpdateFacing(_direction.x, _direction.y);
            _dashTime += Time.deltaTime;
            if (_dashTime >= DashTime)
            {
                if (_target != null)
                    CallSetState(ActorState.Chasing);
                else
                    CallSetState(ActorState.Idle);
                this.PlaySFX(ScreechSFX, MainSFXSource);
                _dashTime = 0.0f;
            }
        }

        /// <summary>
        /// Holds still until LookForTarget finds someone. The switch to Chasing means the screech,
        /// boss music and health bar fire once per sighting rather than every frame.
        /// </summary>
        private void UpdateIdle()
        {
            FreezeMovement();
            LookForTarget();
            if (_target != null)
            {
                this.PlaySFX(ScreechSFX, MainSFXSource);
                CallChangeMusic(true);
                CallShowHealthBar();
                CallSetState(ActorState.Chasing);
            }
        }

        /// <summary>
        /// Walks toward the target and runs the attack timer. When _sinceLastAttack reaches
        /// AttackTime the overshoot is kept by subtracting: AttackTime 2 with a timer of 2.1 leaves
        /// 0.1. The frame that fires adds no delta. With no target it drops to Idle by writing
        /// _state directly.
        /// </summary>
        protected void HandleMovement()
        {
            if (IsDead)
                return;
            if (_target != null)
            {
                var targetVector = _target.transform.position - transform.position;
                targetVector.Normalize();
                UpdatePosition(new Vector2(targetVector.x, targetVector.y), GetSpeed());
                UpdateFacing(targetVector.x, targetVector.y);
                UpdateAnimation(targetVector);
                if (_sinceLastAttack >= GetSettings().AttackTime)
                {
                    _sinceLastAttack -= GetSettings().AttackTime;
                    DoAttack();
                }
                else
                {
                    _sinceLastAttack += Time.deltaTime;
                }
            }
            else if (_state != ActorState.Idle)
            {
                _state = ActorState.Idle;
                CallChangeAnimation("idle", false);
            }
        }

        /// <summary>
        /// Below y 13 the attack is always a dash, whatever the settings say. Otherwise the current
        /// band picks a claw or one of the three bullet patterns; any other attack type does
        /// nothing.
        /// </summary>
        private void DoAttack()
        {
            if (transform.position.y < 13)
            {
                StartDashAttack();
                return;
            }

            var settings = GetSettings();
            var attack = settings.GetAttack();
            switch (attack)
            {
                case AttackTypes.ClawAttack:
                    StartClawAttack();
                    break;
                case AttackTypes.WaveAttack:
                case AttackTypes.SprayAttack:
                case AttackTypes.RadialAttack:
                    StartBulletWaveAttack(attack);
                    break;
            }
        }

        /// <summary>
        /// Chooses settings by health fraction, CurrentHP over max HP: 150 of 300 gives 0.5, which
        /// is passed to each entry's IsValidForHealth in list order. The first match wins, so
        /// overlapping bands resolve to the earlier entry. Null comes back when none match.
        /// </summary>
        private CrabbyAttackSettings GetSettings()
        {
            var destr = GetComponent<Destroyable>();
            var healthPercent = destr.CurrentHP / (float) destr.GetMaxHP();
            foreach (CrabbyAttackSettings setting in AttackSettings)
            {
                if (setting.IsValidForHealth(healthPercent))
                    return setting;
            }

            return null;
        }

        private void StartClawAttack()
        {
            CallSetState(ActorState.Attacking);
            // Random.Range over ints excludes the upper bound, so 0 and 1 are equally likely,
            // choosing the left or right claw.
            var isLeft = UnityEngine.Random.Range(0, 2) == 0;
            CallStartFireClaw(isLeft);
        }

        /// <summary>
        /// In a networked game only the responsible peer sends the RPC, and it goes to all peers
        /// including itself. Offline the coroutine starts locally.
        /// </summary>
        private void CallStartFireClaw(bool isLeft)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                    Rpc("StartFireClaw", SendOptions.All, new object[] {isLeft});
            }
            else
                StartCoroutine(StartFireClaw(isLeft));
        }

        /// <summary>
        /// Reports whether every living player is at or above this enemy's y. The list is built
        /// from the "player" tag on the first call and not refreshed afterwards. Dead players are
        /// skipped, and an empty list yields true.
        /// </summary>
        private bool AllPlayersAbove()
        {
            if (_playerCache == null)
            {
                _playerCache = new List<Player>(4);
                List<GameObject> players = TagSystem.AllGameObjectsForTag("player");
                foreach (var player in players)
                {
                    _playerCache.Add(player.GetComponent<Player>());
                }
            }

            for (var i = 0; i < _playerCache.Count; i++)
            {
                var player = _playerCache[i];
                if (player.IsDead)
                    continue;
                if (player.transform.position.y < transform.position.y)
                    return false;
            }

            return true;
        }

        [ServerRpc]
        private IEnumerator StartFireClaw(bool isLeft)
        {
            var intro = isLeft ? "left-claw-intro" : "right-claw-intro";
            var outro = isLeft ? "left-claw-outro" : "right-claw-outro";
            var prefab = isLeft ? LeftClawPrefab : RightClawPrefab;
            CallChangeAnimation(intro, false);
            yield return new WaitForSeconds(GetAnimationLength(intro));
            var firePos = isLeft ? LeftClawFirePoint.position : RightClawFirePoint.position;
            this.PlaySFX(ClawFireSFX, MainSFXSource);
            SpawnClaw(prefab, firePos);
            CallChangeAnimation(outro, false);
            yield return new WaitForSeconds(GetAnimationLength(outro));
            if (_target != null)
                CallSetState(ActorState.Chasing);
            else
                CallSetState(ActorState.Idle);
        }

        /// <summary>
        /// Only sets the state and zeroes the dash clock. The movement itself happens in
        /// UpdateDashing, while OnStateChange shows the trail and plays DashSFX.
        /// </summary>
        private void StartDashAttack()
        {
            CallChangeAnimation("idle", false);
            CallSetState(ActorState.Dashing);
            _dashTime = 0.0f;
        }

        private void StartBulletWaveAttack(AttackTypes attack)
        {
            CallSetState(ActorState.Attacking);
            // Maps the attack type to its BulletAttacks index; WaveAttack and any unmatched type
            // stay at 0.
            var attackNum = 0;
            switch (attack)
            {
                case AttackTypes.WaveAttack:
                    attackNum = 0;
                    break;
                case AttackTypes.SprayAttack:
                    attackNum = 1;
                    break;
                case AttackTypes.RadialAttack:
                    attackNum = 2;
                    break;
            }

            CallMakeBulletWaves(attackNum);
        }

        private void CallMakeBulletWaves(int attackNum)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                    Rpc("MakeBulletWaves", SendOptions.All, new object[] {attackNum});
            }
            else
                StartCoroutine(MakeBulletWaves(attackNum));
        }


        [ServerRpc]
        private IEnumerator MakeBulletWaves(int attackNum)
        {
            var attack = BulletAttacks[attackNum];
            ChangeAnimation("fire-intro", false);
            yield return new WaitForSeconds(GetAnimationLength("fire-intro"));
            ChangeAnimation("fire-loop", false);
            yield return StartCoroutine(attack.DoAttack(this));
            _sinceAttackStarted = 0.0f;
            ChangeAnimation("fire-outro", false);
            yield return new WaitForSeconds(GetAnimationLength("fire-outro"));
            if (_target != null)
                CallSetState(ActorState.Chasing);
            else
                CallSetState(ActorState.Idle);
        }

        /// <summary>
        /// Spawns one bullet at BulletSpawnTransform, rotated angle degrees about z, with this
        /// enemy as shooter and on its map layer. The damage modifier is 1 + _loopCount, so
        /// _loopCount 2 gives 3.
        /// </summary>
        public void SpawnBullet(float angle)
        {
            var rotation = Quaternion.Euler(0, 0, angle);
            var bullObj = Instantiate(BulletPrefab, BulletSpawnTransform.position, rotation);
            bullObj.SetLayer(LayerMask.NameToLayer("projectile"), gameObject.layer);
            var bul = bullObj.GetComponent<Bullet>();
            bul.ShotBy = gameObject;
            bul.SetMapLayer(gameObject.layer);
            bul.SetDamageModifier(1 + _loopCount);
        }

        public void PlayBulletSound()
        {
            this.PlaySFX(BulletFireSFX, MainSFXSource);
        }

        /// <summary>
        /// Same setup as SpawnBullet, but at the given claw point with a fixed 270-degree z
        /// rotation.
        /// </summary>
        private void SpawnClaw(GameObject prefab, Vector3 pos)
        {
            var rot = Quaternion.Euler(0, 0, 270);
            var bullObj = Instantiate(prefab, pos, rot);
            bullObj.SetLayer(LayerMask.NameToLayer("projectile"), gameObject.layer);
            var bul = bullObj.GetComponent<Bullet>();
            bul.ShotBy = gameObject;
            bul.SetMapLayer(gameObject.layer);
            bul.SetDamageModifier(1 + _loopCount);
        }

        /// <summary>
        /// In a networked game every call is sent as an RPC to all peers; offline it runs directly.
        /// </summary>
        private void CallShowHealthBar()
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("ShowHealthBar", SendOptions.All, new object[0]);
            else
                ShowHealthBar();
        }


        [ServerRpc]
        private void ShowHealthBar()
        {
            var healthBarGo = TagSystem.GameObjectForTag("boss_health_bar");
            var bossBar = healthBarGo.GetComponent<BossHealthBar>();
            bossBar.SetTracking(gameObject.GetComponent<Destroyable>());
        }

        private void CallChangeMusic(bool useBossMusic)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("ChangeMusic", SendOptions.All, new object[] {useBossMusic});
            else
                ChangeMusic(useBossMusic);
        }

        [ServerRpc]
        private void ChangeMusic(bool useBoss)
        {
            if (useBoss)
            {
                var mp = FindObjectOfType<MusicPlayer>();
                mp.PlayMusic(BossMusic);
            }
            else
            {
                var mp = FindObjectOfType<MusicPlayer>();
                mp.PlayPreviousTrack();
            }
        }

        private void OnAnimationComplete(ActorAnimator anim)
        {
        }

        protected override void OnDeath()
        {
            // Music goes back to the previous track after the base death handling.
            base.OnDeath();
            CallChangeMusic(false);
        }

        /// <summary>
        /// The dash trail is visible only in Dashing, and DashSFX plays on entering that state;
        /// every other state hides the trail.
        /// </summary>
        protected override void OnStateChange(int val)
        {
            var state = (ActorState) val;
            switch (state)
            {
                case ActorState.Dashing:
                    DashTrail.SetVisible(true);
                    this.PlaySFX(DashSFX, MainSFXSource);
                    break;
                default:
                    DashTrail.SetVisible(false);
                    break;
            }
        }

        /// <summary>
        /// The walk loop sounds only while the run animation is playing.
        /// </summary>
        protected override void OnAnimationChange(string newAnimation)
        {
            base.OnAnimationChange(newAnimation);
            if (newAnimation == "run")
                WalkSound.PlayLoop();
            else
                WalkSound.StopLoop();
        }
    }
}
