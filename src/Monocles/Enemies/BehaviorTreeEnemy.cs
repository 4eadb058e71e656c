using Auditory;
using BetterTags;
using Powers;
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
	/// <summary>
	/// An enemy driven by a behavior tree from the mods: its own clone of the tree named
	/// BehaviorTreeName is ticked every update with a context holding this enemy under "parent".
	/// Animation events, hits ("OnHit", data under "hit_data") and collisions with actors
	/// ("OnCollision", actor under "collision_hit_actor") are passed on to the tree as events.
	/// </summary>
	public class BehaviorTreeEnemy : Enemy
	{
		public string BehaviorTreeName;
		public AudioClip BossMusic;
		public string UniqueTag { get; private set; }

		private Node _root;
		private Context _context;
		private float _speed;

		protected override void Start()
		{
			_speed = Speed;
			_context = new Context();
			_context.Set("parent", this);
			var tree = Catalog<BehaviorTree>.GetEntryByName(BehaviorTreeName);
			if (tree == null)
			{
				Debug.LogWarning("Can't find behavior tree: " + BehaviorTreeName);
			}
			else
			{
				_root = tree.Root.Clone();
			}
			UniqueTag = "enemy_" + (NetworkManager.IsNetworkedGame ? NetworkObj.ObjectId : (uint)GetInstanceID());
			gameObject.AddTag(UniqueTag);
			base.Start();
		}

		protected override void UpdateForState()
		{
			if (_state == ActorState.Knockback)
			{
				HandleKnockback();
				return;
			}
			if (_root == null || IsDead) return;

			if (HasTarget()) LookForTarget(false);
			_context.Set("delta_time", Time.deltaTime);
			if (_root.Tick(_context) != ReturnState.Running)
			{
				_root.Reset();
			}
		}

		public override void ProcessEvent(string evt)
		{
			if (_root != null) _root.ProcessEvent(evt, _context);
		}

		protected override void OnHit(HitData data)
		{
			base.OnHit(data);
			if (data == null) return;
			_context.Set("hit_data", data);
			ProcessEvent("OnHit");
		}

		protected override void OnCollisionEnter(Collision c)
		{
			base.OnCollisionEnter(c);
			var actor = c.gameObject.GetComponent<Actor>();
			if (actor == null) return;
			_context.Set("collision_hit_actor", actor);
			ProcessEvent("OnCollision");
		}

		public Actor GetTarget()
		{
			return _target;
		}

		public Mapgen.Common.Map GetCurrentMap()
		{
			return GetMap();
		}

		public override float GetSpeed()
		{
			return Speed == 0 ? 0 : base.GetSpeed() * _speed / Speed;
		}

		public void UpdatePosition(Vector3 dir)
		{
			_direction = dir;
			UpdatePosition(dir, GetSpeed());
			UpdateFacing(dir.x, dir.y);
		}

		public void UpdateCollisionState(bool isEnabled)
		{
			_collider.enabled = isEnabled;
		}

		public GameObject SpawnEnemy(string prefab, Vector2 offset)
		{
			var toSpawn = EnemyCatalog.GetPrefabByName(prefab);
			var pos = transform.position + (Vector3)offset;
			GameObject spawned = null;
			if (NetworkManager.IsNetworkedGame)
			{
				spawned = NetworkManager.Instantiate(toSpawn, pos, Quaternion.identity, Vector3.one);
			}
			else
			{
				spawned = Instantiate(toSpawn, pos, Quaternion.identity);
			}

			var e = spawned.GetComponent<Enemy>();
			e.CallSetLayerRecursively(gameObject.layer);
			e.CallSetParent(Zone.ToTag(gameObject.layer) + "_enemies");
			e.CallModifyDifficulty(_loopCount);
			return spawned;
		}

		public void CallSetSpeed(float speed)
		{
			if (NetworkManager.IsNetworkedGame)
			{
				Rpc("SetSpeed", SendOptions.All, speed);
			}
			else
			{
				SetSpeed(speed);
			}
		}

		[ServerRpc]
		private void SetSpeed(float speed)
		{
			_speed = speed;
		}

		public void CallSpawnBullet(string prefab, float xOffset, float yOffset, float angle)
		{
			if (NetworkManager.IsNetworkedGame)
			{
				Rpc("SpawnBullet", SendOptions.All, prefab, xOffset, yOffset, angle);
			}
			else
			{
				SpawnBullet(prefab, xOffset, yOffset, angle);
			}
		}

		[ServerRpc]
		private void SpawnBullet(string prefab, float xOffset, float yOffset, float angle)
		{
			var bullObj = SpawnAt(prefab, xOffset, yOffset, angle);
			bullObj.SetLayer(LayerMask.NameToLayer("projectile"), gameObject.layer);
			var bul = bullObj.GetComponent<Bullet>();
			bul.ShotBy = gameObject;
			bul.SetMapLayer(gameObject.layer);
			bul.SetDamageModifier(1 + _loopCount);
		}

		public void CallSpawnEffect(string prefab, float x, float y, float angle)
		{
			if (NetworkManager.IsNetworkedGame)
			{
				Rpc("SpawnEffect", SendOptions.All, prefab, x, y, angle);
			}
			else
			{
				SpawnEffect(prefab, x, y, angle);
			}
		}

		[ServerRpc]
		private void SpawnEffect(string prefab, float x, float y, float angle)
		{
			var effect = SpawnAt(prefab, x, y, angle);
			if (ShouldFlip)
			{
				effect.transform.localScale = transform.localScale;
			}
			effect.SetLayer(gameObject.layer, true);
		}

		// A local copy of the named prefab at this enemy's position plus (x, y), turned by angle degrees.
		private GameObject SpawnAt(string prefab, float x, float y, float angle)
		{
			var pos = transform.position;
			return NetworkManager.SpawnLocalObject(prefab, new Vector3(pos.x + x, pos.y + y, 0f), Quaternion.Euler(0, 0, angle));
		}

		public void CallPlayMusic()
		{
			if (NetworkManager.IsNetworkedGame)
			{
				Rpc("PlayMusic", SendOptions.All);
			}
			else
			{
				PlayMusic();
			}
		}

		[ServerRpc]
		private void PlayMusic()
		{
			FindObjectOfType<MusicPlayer>().PlayMusic(BossMusic);
		}

		public void CallEndMusic()
		{
			if (NetworkManager.IsNetworkedGame)
			{
				Rpc("EndMusic", SendOptions.All);
			}
			else
			{
				EndMusic();
			}
		}

		[ServerRpc]
		private void EndMusic()
		{
			FindObjectOfType<MusicPlayer>().PlayPreviousTrack();
		}

		public void CallPlaySound(string sound)
		{
			if (NetworkManager.IsNetworkedGame)
			{
				Rpc("PlaySound", SendOptions.All, sound);
			}
			else
			{
				PlaySound(sound);
			}
		}

		[ServerRpc]
		private void PlaySound(string sound)
		{
			PlaySFX(sound);
		}

		public void CallShowHealthBar()
		{
			if (NetworkManager.IsNetworkedGame)
			{
				Rpc("ShowHealthBar", SendOptions.All);
			}
			else
			{
				ShowHealthBar();
			}
		}

		[ServerRpc]
		private void ShowHealthBar()
		{
			var bar = TagSystem.GameObjectForTag("boss_health_bar").GetComponent<BossHealthBar>();
			bar.SetTracking(gameObject.GetComponent<Destroyable>());
		}
	}
}
