/*
 * Base behaviour for networked enemy actors. The owning peer runs the state logic a subclass
 * supplies through UpdateForState, while other peers only ease towards positions and directions
 * received over the network. Targeting uses an aggro table fed by hits, ally alerts and periodic
 * line-of-sight scans for players, and the movement helpers steer along the target player's
 * pathing map. Die spawns loot and destroys the object, and OnDestroy plays the destruction
 * effects. A loop count set by ModifyDifficulty scales health, damage and loot. The file also
 * holds a plain class of enemy density settings.
 */
using BetterTags;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
	/// <summary>
	/// Abstract actor for enemies; UpdateFromCaller calls the subclass's UpdateForState each frame
	/// on the owning peer unless the enemy is under control or still in its spawn delay.
	/// </summary>
	[RequireComponent(typeof(ActorAnimator))][RequireComponent(typeof(Destroyable))]
	public abstract class Enemy : Actor
	{
		/// <summary>
		/// Threat per actor. Start creates it, or AddToAggro does if it runs first, so aggro added
		/// before Start is kept.
		/// </summary>
		protected AggroTable _aggro;
		/// <summary>
		/// Direction and position last written by NetSerialize; ShouldWriteNetworkData compares
		/// against them to skip unchanged updates.
		/// </summary>
		protected Vector3 _lastDirection;
		protected Vector3 _lastPosition;
		/// <summary>
		/// Player objects fetched by tag on the first FindClosest call and reused on every later
		/// call.
		/// </summary>
		private List<GameObject> _playerList;
		protected float _sinceAttackStarted;
		protected float _sinceLastAttack;
		/// <summary>
		/// Seconds accumulated by ShouldScan. Start seeds it at a random value below PlayerScanRate
		/// so enemies spawned together scan on different frames.
		/// </summary>
		protected float _sinceLastScan;
		/// <summary>
		/// Difficulty loop set by ModifyDifficulty: damage is multiplied by 1 + this, and loot by 1
		/// + half of it.
		/// </summary>
		protected int _loopCount = 0;
		protected Actor _target;
		protected bool _underControl;
		/// <summary>
		/// ViewRange squared, computed once in Start so FindClosest can compare squared distances;
		/// changing ViewRange after Start has no effect on it.
		/// </summary>
		protected float _viewRangeSq;
		public float AllyNotificationRange;
		public float AttackSpeed;
		public float AttackTime;
		public float CameraShakeOnDeathStrength = 0.33f;
		public float CameraShakeOnDeathTime = 0.1f;
		public float CameraShakeRange = 20;
		public int ContactDamage = 200;
		public string DeathRattleSFX;
		public GameObject ExplosionPrefab;
		public OldLootRank LootRank;
		public string LootTable = "base-lvl0_default";
		public int MeleeDamage;
		public float MeleeKnockback;
		public float MovementLerpMultiplier;
		public float PlayerScanRate;
		public string RemainsSprite;
		public EnemyTier Tier;
		public float ViewRange;
		public string VisibleName;
		/// <summary>
		/// Seconds left of the spawn freeze started by SetInitialDelay. While it is positive,
		/// UpdateFromCaller only animates and holds the enemy still.
		/// </summary>
		protected float _enableTimeRemaining;
		public float EnableDelayTime = 3;

		protected abstract void UpdateForState();

		public void SetInitialDelay()
		{
			_enableTimeRemaining = EnableDelayTime;
		}

		/// <summary>
		/// Adds a death screen shake, weakened by each nearby player's distance, after the base
		/// death handling.
		/// </summary>
		protected override void OnDeath()
		{
			base.OnDeath();

			DoScreenShake(CameraShakeOnDeathTime, CameraShakeOnDeathStrength);
		}

		protected virtual void ProcessAdditionalNetworkData(BitStream stream, NetworkMessageInfo info) { }

		public int GetLoopCount()
		{
			return _loopCount;
		}

		/// <summary>
		/// Unset lets Start tell whether anything assigned a state between Awake and Start; only an
		/// untouched state becomes Idle.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			_state = ActorState.Unset;
		}

		protected override void Start()
		{
			base.Start();
			if (_state == ActorState.Unset)
			{
				_state = ActorState.Idle;
			}
			_correctPos = transform.position;
			if (_aggro == null)
			{
				_aggro = new AggroTable();
			}
			_viewRangeSq = ViewRange * ViewRange;
			_sinceLastScan = Random.Range(0, PlayerScanRate);
			// Starts the attack timer as if a full AttackTime has already passed.
			_sinceLastAttack = AttackTime;
			if (!_actorAnimator.IsPlaying)
			{
				CallChangeAnimation("idle", false);
			}
		}

		protected void DoScreenShake(float duration, float str)
		{
			var players = FindPlayersInRange(CameraShakeRange);

			foreach (var p in players)
			{
				// Strength falls off linearly to zero at CameraShakeRange, e.g. str 0.33, range
				// 20, player 5 away: 0.33 × (1 − 0.25) ≈ 0.25.
				var modStr = str * Mathf.Clamp01(1 - Vector3.Distance(p.transform.position, transform.position) / CameraShakeRange);
				// Players right at the edge would get a near-zero shake, so they are skipped.
				if (MMath.Approx(modStr, 0.0f))
				{
					continue;
				}

				p.GetComponent<Player>().CallShakeCamera(duration, modStr);
			}
		}

		public void SetUnderControl(bool val)
		{
			_underControl = val;
			// Kinematic so the physics engine stops moving the body while something else controls
			// it.
			this._rigidbody.isKinematic = val;
		}

		protected virtual void OnContact(Player player)
		{
			Destroyable des = player.GetDestroyable();
			// Contact damage grows with the loop, e.g. 200 at loop 2 deals 600. The enemy is then
			// knocked back from the player's position.
			des.TakeMeleeHit(this, ContactDamage * (1 + _loopCount), MeleeKnockback);
			CallKnockback(player.transform.position, KnockbackDistance);
		}

		public override void UpdateFromCaller()
		{
			// Only the peer responsible for this object runs AI, bounds, status and regen; other
			// peers just follow the network state.
			if (NetworkManager.ResponsibleForObject(NetworkObj))
			{
				if (_enableTimeRemaining > 0)
				{
					_actorAnimator.UpdateAnimator();
					FreezeMovement();
					// The countdown happens only on the owner and returns early, so the state
					// logic, bounds check and status effects wait until the delay ends.
					_enableTimeRemaining -= Time.deltaTime;
					return;
				}

				if (!_underControl)
				{
					UpdateForState();
				}
				DestroyIfOutOfBounds();
				UpdateStatusEffects();
                UpdateHealthRegen();
            }
			else
			{
				UpdateNetworkInstance();
				DrawNetworkDebug();
			}
			// Both branches animate here; the delay branch above already animated before it
			// returned.
			_actorAnimator.UpdateAnimator();
        }

        private void DestroyIfOutOfBounds()
        {
            // GetMap is expected to fill _map, which the bounds check below reads.
            if (_map == null)
            {
                GetMap();
            }
            Vector3 pos = transform.position;
			// Any position with x or y below zero, or at or past the map width or height, removes
			// the enemy.
			if (pos.x < 0 || pos.y < 0 || pos.x >= _map.Width || pos.y >= _map.Height)
			{
				if (NetworkManager.IsNetworkedGame)
				{
					NetworkManager.Destroy(this.gameObject);
				}
				else
				{
					Destroy(this.gameObject);
				}
            }
        }

        protected virtual void OnCollisionEnter(Collision c)
		{
			// Only the owner applies contact damage, so a collision seen on several peers hits
			// once.
			if (NetworkManager.ResponsibleForObject(NetworkObj))
			{
				if (c.gameObject.HasTag("player"))
				{
					Player p = c.gameObject.GetComponent<Player>();
					OnContact(p);
				}
			}
		}

		public virtual void SetDirection(Vector3 dir)
		{
			_direction = dir;
		}

		public virtual void UpdateNetworkInstance()
		{
			// Prediction runs only while the last update is recent enough. Past
			// MaxPositionPredictionTime the enemy holds still until the next NetDeserialize resets
			// _timeDiff.
			if (_timeDiff < MaxPositionPredictionTime)
			{
				Vector3 predPos = GetPredictedPosition();
				transform.position = Vector3.Lerp(transform.position, predPos, MovementLerpMultiplier * Time.deltaTime);
			}

			if (ShouldFlip)
			{
				UpdateFacing(_direction.x, _direction.y);
			}
			else
			{
				UpdateFacing(1, 0);
			}

			// _timeDiff keeps growing between updates, so the predicted position and the cut-off
			// above use the time since the last received state.
			_timeDiff += GetDeltaTimeAsLong();
			UpdateSortOrder();
		}

		protected void CheckForMeleePlayerHit()
		{
			// Overlaps include any actor or prop on this layer, not only players, so melee hits
			// them all.
			List<Destroyable> overlaps = FindOverlappedDestroyables();

			foreach (var d in overlaps)
			{
				d.TakeMeleeHit(this, MeleeDamage * (1 + _loopCount), MeleeKnockback);
			}

			// Any hit ends the attack: it resets the cooldown, drops to idle and knocks this enemy
			// back from the first thing hit.
			if (overlaps.Count > 0)
			{
				_sinceLastAttack = 0;
				CallChangeAnimation("idle", false);
				_state = ActorState.Idle;
				_direction = Vector3.zero;
				CallKnockback(overlaps[0].transform.position, KnockbackDistance);
			}
		}

		protected List<Destroyable> FindOverlappedDestroyables()
		{
			List<Destroyable> results = new List<Destroyable>();

			Bounds b = GetComponent<Collider>().bounds;
			// Broad search with a radius of the collider's width plus height, narrowed below by an
			// exact bounds intersection.
			Collider[] overlaps = Physics.OverlapSphere(transform.position, b.size.x + b.size.y, 1 << gameObject.layer);
			foreach (Collider c in overlaps)
			{
				// Skips the enemy's own collider, which the sphere always contains.
				if (c == GetComponent<Collider>())
				{
					continue;
				}
				Actor a = c.GetComponent<Actor>();
				if (a != null && b.Intersects(c.bounds))
				{
					results.Add(a.GetDestroyable());
				}
				Prop p = c.GetComponent<Prop>();
				if (p != null && b.Intersects(c.bounds))
				{
					results.Add(p.GetDestroyable());
				}
			}

			return results;
		}

		internal void LookForTarget()
		{
			LookForTarget(true);
		}
		internal bool HasTarget()
		{
			return _target != null;
		}
		/// <summary>
		/// The highest-threat actor wins. Only with no threat does it scan for the closest visible
		/// player, and ShouldScan's timer advances only on those calls.
		/// </summary>
		protected void LookForTarget(bool changeState)
		{
			_aggro.UpdateTable(gameObject.layer);
			Actor potTarget = _aggro.GetTopThreat();
			_target = potTarget;
            if (potTarget != null)
            {
                if (changeState) { _state = ActorState.Chasing; }
            }
            else
            {
                if (ShouldScan())
                {
                    Player closest = FindClosest();
                    if (closest != null)
                    {
                        // Registers the player with zero aggro so later table updates can rank it.
                        _aggro.IncrementAggro(closest, 0);
                        _target = closest;
                    }
                }
            }
        }

		public void MoveTowardsTarget()
		{
			_direction = DirectionTowardsTarget();
			UpdatePosition(_direction, GetSpeed());
			UpdateFacing(_direction.x, _direction.y);
			UpdateAnimation(_direction);
		}

		public void MoveAwayFromTarget()
		{
			_direction = DirectionAwayFromTarget();
			UpdatePosition(_direction, GetSpeed());
			UpdateFacing(_direction.x, _direction.y);
			UpdateAnimation(_direction);
		}

		public Vector3 DirectionTowardsTarget()
		{
			if(HasTarget() == false) { 
				return Vector3.zero; 
			}

			// Only an exact Player type uses the pathing map; any other target, including a
			// subclass of Player, is approached in a straight line.
			if (_target.GetType() == typeof(Player))
			{
				var pos = transform.position;
				int x = Mathf.FloorToInt(pos.x);
				int y = Mathf.FloorToInt(pos.y);

				Vector3 p_dir = _target.transform.position - transform.position;

				// Within about 1.73 units (squared distance under 3) it heads straight for the
				// player instead of following the map.
				if(p_dir.sqrMagnitude < 3)
				{
					return p_dir.normalized;
				}

				Player p = (Player)_target;
				DijkstraMap playerMap = p.PathingMap;

				// Steps towards the neighbouring cell that the player's pathing map picks for this
				// cell; with none it falls back to a straight line.
				DijkstraPoint towards = playerMap.GetLowestNeighbor(x, y);

				if (towards == null)
				{
					return p_dir.normalized;
				}

				// Adding 0.5 aims at the centre of that grid cell rather than its corner.
				p_dir = new Vector3(towards.x + 0.5f, towards.y + 0.5f, 0) - pos;

				return p_dir.normalized;

			}
			else
			{
				Vector3 dirToTgt = _target.transform.position - transform.position;
				return dirToTgt.normalized;
			}
		}

		public Vector3 DirectionAwayFromTarget()
		{
			Vector3 pos = transform.position;
			if (!HasTarget()) { return Vector3.zero; }
			Vector3 diff = pos - _target.transform.position;

			if (_target.GetType() == typeof(Player))
			{
				// Within 5 units it flees straight away; farther out it follows the pathing map's
				// chosen neighbour.
				if (diff.magnitude < 5)
				{
					return diff.normalized;
				}
				int x = Mathf.FloorToInt(pos.x);
				int y = Mathf.FloorToInt(pos.y);

				Player p = (Player)_target;
				DijkstraMap playerMap = p.PathingMap;

				DijkstraPoint away = playerMap.GetHighestNeighbor(x, y);
				if (away != null)
				{
					diff = new Vector3(away.x + 0.5f, away.y + 0.5f, 0) - pos;

					return diff.normalized;
				}

				return diff.normalized;
			}
			else
			{
				return diff.normalized;
			}
		}

		/// <summary>
		/// Returns the player's pathing-map weight at this enemy's cell, or −1 when the target is
		/// not a Player.
		/// </summary>
		public float GetPathingDistance()
		{
			if (HasTarget() && _target.GetType() == typeof(Player))
			{
				Player p = (Player)_target;
				DijkstraMap playerMap = p.PathingMap;
				var myPos = transform.position;
				int x = Mathf.FloorToInt(myPos.x);
				int y = Mathf.FloorToInt(myPos.y);
				return playerMap.GetWeight(x, y);
			}

			return -1f;
		}

		protected bool HasPathToTarget()
		{
			if (!HasTarget()) { return false; }
			Vector3 vToPlayer = (_target.transform.position - transform.position);
			// The ray reaches one unit past the target, so anything on the mask up to just behind
			// the target counts as blocking.
			float dist = vToPlayer.magnitude + 1;
			vToPlayer.Normalize();
			// A hit on the mask built from this layer plus five means no clear line to the target.
			bool hit = Physics.Raycast(transform.position, vToPlayer, dist, 1 << (gameObject.layer + 5));
			if (hit)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Subtracting keeps any overshoot, e.g. rate 0.5 and 0.53 accumulated returns true and
		/// carries 0.03 into the next interval.
		/// </summary>
		protected bool ShouldScan()
		{
			_sinceLastScan += Time.deltaTime;

			if(_sinceLastScan >= PlayerScanRate)
			{
				_sinceLastScan -= PlayerScanRate;
				return true;
			}

			return false;
		}

		protected override void OnKnockbackComplete()
		{
			_direction = Vector3.zero;
			// When knockback ends the enemy resumes chasing if it still has a target, otherwise it
			// idles.
			if (_target == null)
			{
				CallSetState(ActorState.Idle);
			}
			else
			{
				CallSetState(ActorState.Chasing);
			}
		}

		protected void UpdateAnimation(Vector2 dir)
		{
			if (dir.magnitude > 0)
			{
				CallChangeAnimation("run", false);
			}
			else
			{
				CallChangeAnimation("idle", false);
			}
		}

		/// <summary>
		/// Returns the nearest living player on this layer within view range that is not hidden
		/// behind anything on the blocking mask, or null.
		/// </summary>
		protected Player FindClosest()
		{
			if (_playerList == null)
			{
				_playerList = TagSystem.AllGameObjectsForTag("player");
			}
			int len = _playerList.Count;
			if (len == 0)
			{
				return null;
			}

			float distSq = float.MaxValue;
			Player closest = null;
			Vector3 pos = transform.position;
			for (int i = 0; i < len; i++)
			{
				GameObject go = _playerList[i];
				if (go.layer != gameObject.layer)
				{
					continue;
				}

				Vector3 diff = go.transform.position - pos;
				if (diff.sqrMagnitude > _viewRangeSq)
				{
					continue;
				}

				Player ply = go.GetComponent<Player>();
				if (ply == null || ply.IsDead)
				{
					continue;
				}

				RaycastHit rh;
				if (Physics.Raycast(transform.position, diff, out rh, float.MaxValue, 1 << (gameObject.layer + 5)))
				{
					// A blocking hit nearer than the player means the view is obstructed.
					if (rh.distance * rh.distance < diff.sqrMagnitude)
					{
						continue;
					}
				}

				float d = diff.sqrMagnitude;
				if (d < distSq)
				{
					distSq = d;
					closest = ply;
				}
			}

			return closest;
		}

		protected List<GameObject> FindPlayersInRange(float range)
		{
			List<GameObject> result = new List<GameObject>();

			// Fetched fresh on each call, unlike FindClosest's cached list.
			List<GameObject> playerList = TagSystem.AllGameObjectsForTag("player");
			float rangeSq = range * range;
			// loop through them all
			foreach (var p in playerList)
			{
				if (p.layer != gameObject.layer)
				{
					continue;
				}

				float dist = (this.transform.position - p.transform.position).sqrMagnitude;
				if (dist <= rangeSq)
				{
					result.Add(p);
				}
			}

			return result;
		}

		protected virtual void OnHit(HitData data)
		{
			if(data == null) { return; }
			if (data.Attacker != null)
			{
				var attacker = data.Attacker.GetComponent<Actor>();
				// Read before AddToAggro, which sets _target when it is null, so the first hit on
				// an idle enemy does not alert allies; only later hits do.
				var alreadyInCombat = _target != null;
				AddToAggro(attacker, data.Damage);
				if (alreadyInCombat)
				{
					NotifyNearbyEnemies(attacker);
				}
			}
			// Knockback applies only when the enemy is free, alive, able to be knocked back and
			// the hit carries knockback.
			if (!_underControl && !_destroyable.IsDead && CanKnockback && data.Knockback > 0)
			{
				CallKnockback(data.Location, data.Knockback);
			}
		}

		protected virtual void OnFalseHit() { }

		public void NotifyNearbyEnemies(Actor aggressor)
		{
			// Only players trigger the alert; any other attacker, or null, is ignored.
			if(aggressor == null || aggressor.GetType() != typeof(Player))
			{
				return;
			}

			// Every enemy-tagged object with a collider on this layer within range gets 100 aggro,
			// which can include this enemy itself.
			Collider[] colliders = Physics.OverlapSphere(transform.position, AllyNotificationRange, 1 << gameObject.layer);
			for(int i = 0; i < colliders.Length; i++)
			{
				var obj = colliders[i].gameObject;
				if(obj.HasTag("enemy"))
				{
					var e = obj.GetComponent<Enemy>();
					if(e != null)
					{
						e.AddToAggro(aggressor, 100);
					}
				}
			}
		}

		/// <summary>
		/// Adds threat and takes the actor as target if none is set, or always when
		/// overrideCurrentTarget is true.
		/// </summary>
		public void AddToAggro(Actor a, int amount, bool overrideCurrentTarget = false)
		{
			if(_aggro == null)
			{
				_aggro = new AggroTable();
			}
			_aggro.IncrementAggro(a, amount);
			if (overrideCurrentTarget)
			{
				_target = a;
			}
			else if (_target == null)
			{
				_target = a;
			}
		}

		public void Die()
		{
			// The IsDead guard stops a second call from spawning loot twice.
			if (IsDead) { return; }
			_state = ActorState.Dead;
			// On a networked peer that does not own the enemy, Die only marks it dead; the owner
			// spawns loot and destroys it for everyone.
			if (NetworkManager.IsNetworkedGame)
			{
				if (NetworkManager.ResponsibleForObject(NetworkObj))
				{
					SpawnLoot();
					HandleDeath();
					NetworkManager.Destroy(this.gameObject);
				}
			}
			else
			{
				SpawnLoot();
				HandleDeath();
				Destroy(this.gameObject);
			}
		}

		void OnDestroy()
		{
			// Explosion, remains and death sound run from destruction only when ShouldDoDestroy
			// allows it.
			DoDestroySteps(ShouldDoDestroy());
        }

        void DoDestroySteps(bool shouldDo)
        {
            if (shouldDo)
            {
                CreateExplosion();
                CreateRemains();
                PlaySFXAtPosition(DeathRattleSFX, 1.0f);
            }
        }

        private void HandleDeath()
		{
			OnDeath();
		}

		protected void SpawnLoot()
		{
            if (NetworkManager.ResponsibleForObject(NetworkObj))
            {
                int amt = 0;
                switch (LootRank)
                {
                    case OldLootRank.Small:
                        amt = 3;
                        break;
                    case OldLootRank.Medium:
                        amt = 6;
                        break;
                    case OldLootRank.Large:
                        amt = 9;
                        break;
                    case OldLootRank.Huge:
                        amt = 12;
                        break;
                    case OldLootRank.Boss:
                        amt = 30;
                        break;
                }
                // Loot scales with the loop, e.g. Medium (6) at loop 3 gives 6 × 2.5 = 15 rolls.
                amt = (int)(amt * (1 + _loopCount * 0.5f));

                LootTable lootTable = Catalog<LootTable>.GetEntryByName(this.LootTable);

                // A missing table logs a warning and spawns nothing.
                if (lootTable == null)
                {
                    Debug.LogWarning("Can't find loot table for name: " + this.LootTable);
                    return;
                }

                for (int i = 0; i < amt; i++)
                {
                    // Each roll spawns under the enemy's parent object at its position.
                    lootTable.RollForAndSpawnLoot(transform.parent.gameObject, transform.position, Random.Range(1f, 3f));
                }
			}
		}

		protected void CreateExplosion()
		{
			GameObject go = Instantiate(ExplosionPrefab, transform.position, transform.rotation);
			go.transform.parent = transform.parent;
			go.SetLayer(gameObject.layer, false);
			Vector3 scale = go.transform.localScale;
			// Mirrors the explosion to match the sign of the enemy's x scale, i.e. its facing.
			scale.x *= Mathf.Sign(transform.localScale.x);
			Explosion exp = go.GetComponent<Explosion>();
			if(exp != null)
			{
				// Explosion damage scales like the enemy's other attacks, by 1 + loop.
				exp.SetDamageModifier(1 + _loopCount);
			}
			go.transform.localScale = scale;
		}

		private void CreateRemains()
		{
			if (!string.IsNullOrEmpty(RemainsSprite))
			{
				GameObject go = NetworkManager.SpawnLocalObject("Sorted Sprite Prefab", transform.position, transform.rotation);
				go.SetLayer(gameObject.layer, true);
				SortedSprite srt = go.GetComponent<SortedSprite>();
				srt.SetSpriteInfo(RemainsSprite);
				// Remains go under the tagged container for this level, whose number is the layer
				// minus the level-0 layer constant.
				GameObject lvlEnemyObj = TagSystem.GameObjectForTag("level_" + (gameObject.layer - LayerConstants.LEVEL_0_NUMBER) + "_enemies");
				go.transform.parent = lvlEnemyObj.transform;
				Vector3 flip = go.transform.localScale;
				// Random.Range(0, 2) yields 0 or 1, so the x scale is multiplied by −1 or +1 at
				// random.
				flip.x *= -1 + 2 * Random.Range(0, 2);
				go.transform.localScale = flip;
			}
		}

		#region Data

		public override bool HasData()
		{
			return ShouldWriteNetworkData();
		}

		/// <summary>
		/// Packs position and direction into one int each, then records them so the next
		/// ShouldWriteNetworkData reports only changes.
		/// </summary>
		public override void NetSerialize(BinaryWriter writer)
		{
			Vector3 pos = transform.position;
			int posData = DataPacking.PosToInt(pos);
			int dirData = DataPacking.DirToInt(_direction);
			writer.Write(posData);
			writer.Write(dirData);
			_lastDirection = _direction;
			_lastPosition = pos;
		}

		public override void NetDeserialize(BinaryReader reader, long timestamp)
		{
            base.NetDeserialize(reader, timestamp);
            // Both ints are read before the timestamp check so the stream is consumed even when
            // the update is dropped.
            int posData = reader.ReadInt32();
            int dirData = reader.ReadInt32();
            // Updates older than the newest one applied are ignored.
            if (timestamp < _lastTime)
            {
                return;
            }

            _lastTime = timestamp;
            Vector3 pos = DataPacking.IntToPos(posData);
            _direction = DataPacking.IntToDir(dirData);
            // Keeps the local z so only the map-plane position is corrected.
            _correctPos = new Vector3(pos.x, pos.y, transform.position.z);
            // Age of this update, used by UpdateNetworkInstance to predict and to stop predicting.
            _timeDiff = NetworkManager.ServerTime - timestamp;
		}

		protected virtual bool ShouldWriteNetworkData()
		{
			return _lastPosition != transform.position || _lastDirection != _direction;
		}

		#region modify difficulty

		public void CallModifyDifficulty(int loopCount)
		{
			if (NetworkManager.IsNetworkedGame)
			{
				// In a networked game every peer applies the change through an RPC; offline it
				// applies directly.
				Rpc("ModifyDifficulty", SendOptions.All, loopCount);
			}
			else
			{
				ModifyDifficulty(loopCount);
			}
		}

		[ServerRpc]
		protected void ModifyDifficulty(int loopCount)
		{
			_loopCount = loopCount;
			int maxHP = _destroyable.GetMaxHP();
			// Health grows by 20% per loop, e.g. 1000 max HP at loop 2 becomes 1400.
			int newMax = Mathf.RoundToInt(maxHP * (1 + (0.2f * loopCount)));
			_destroyable.SetHealthExplicitly(newMax);
		}

		#endregion

		#endregion

		#region debug

		/// <summary>
		/// Debug drawing of the received position, the facing and the predicted position, drawn on
		/// non-owning peers.
		/// </summary>
		private void DrawNetworkDebug()
		{
			DDraw.DrawBox(transform.position, Color.blue);
			if (NetworkManager.IsNetworkedGame && !NetworkObj.IsMine)
			{
				DDraw.DrawLine(_correctPos, transform.position, Color.red);
				DDraw.DrawBox(_correctPos, Vector3.one, Color.green);
				DDraw.DrawLine(transform.position, transform.position + _direction * 2, Color.yellow);
				DDraw.DrawBox(_correctPos + _direction * GetTimeDiffAsFloat() * GetSpeed(), Vector3.one, Color.magenta);
			}
		}

		#endregion
	}

	#region Density Stuff
	/// <summary>
	/// Base and variance values for four enemy density levels.
	/// </summary>
	public class EnemyDensityInfo
	{
		public class DensitySetting
		{
			public float Base;
			public float Variance;

			public DensitySetting() { }

			public DensitySetting(float b, float v)
			{
				Base = b;
				Variance = v;
			}

			public override string ToString()
			{
				return string.Format("Base: {0}, Variance: {1}", this.Base, this.Variance);
			}
		}

		public DensitySetting Default;
		public DensitySetting Low;
		public DensitySetting Medium;
		public DensitySetting High;

		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.AppendFormat("Default: {0}\n", this.Default);
			builder.AppendFormat("Low: {0}\n", this.Low);
			builder.AppendFormat("Medium: {0}\n", this.Medium);
			builder.AppendFormat("High: {0}\n", this.High);

			return builder.ToString();
		}

		/// <summary>
		/// Returns a new instance on each call, so callers can change it without affecting other
		/// callers.
		/// </summary>
		public static EnemyDensityInfo GetBaseSettings()
		{
			return new EnemyDensityInfo()
			{
				Default = new DensitySetting(0.06f, 0.08f),
				Low = new DensitySetting(0.02f, 0.02f),
				Medium = new DensitySetting(0.08f, 0.03f),
				High = new DensitySetting(0.16f, 0.04f)
			};
		}
	}

	#endregion
}
