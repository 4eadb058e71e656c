/*
 * Base behaviour for collectible objects: it moves the object toward a destination, keeps its
 * sprite sorted by height on the map, detects touching players and plays pickup particles and
 * sound, while subclasses supply OnCollect. Collection runs once per object. A touching player
 * triggers CallLootCollect on the peer responsible for the object; in a networked game this sends
 * the player's object id to the server, and otherwise it calls OnCollect directly.
 */
using UnityEngine;
using Alsatix.Networking;
using Alsatix.Monocles;

namespace Alsatix.Monocles
{
	public abstract class Lootable : MonocleBehavior
	{
		protected bool _collected;
		protected Vector3 _dest;

		public string OnPickupParticles;
		public string PickupSFX;

		public bool AutoPickup = true;

		public UnityEngine.SpriteRenderer Sprite;

		protected void UpdatePositionIfNecessary()
		{
			// Returns early once settled; the snap below makes the position equal the destination,
			// so this check stops further movement.
			if (_dest == transform.position) 
			{
				return;
			}


			// Eases toward the destination at 8 × deltaTime and snaps once within 0.05 units.
			transform.position = Vector3.Slerp (transform.position, _dest, 8f * Time.deltaTime);
			var distFromDest = (_dest - transform.position).magnitude;
			if (Mathf.Abs (distFromDest) <= 0.05f) {
				_dest = transform.position;
			}

			// check and set sorting order if necessary
			if (_map == null) 
			{
				GetMap ();
			}

			if (_map != null) 
			{
				// Sort order follows the y position on the map, so it is recomputed while the
				// object moves.
				var sortOrder = Actor.CalculateSortOrder (_map, transform.position.y);
				if (Sprite.sortingOrder != sortOrder) 
				{
					Sprite.sortingOrder = sortOrder;
				}
			}
		}

		protected Vector3 ClampMovementToMap(Vector3 pos, Vector3 dest)
		{
			if (_map == null) 
			{
				GetMap ();
			}

			if (_map == null) 
			{
				return dest;
			}

			var dir = dest - pos;
			// + binds tighter than <<, so this is 1 << (Layer + 5); map layer 3 gives bit 8, with
			// value 256.
			var mask = 1 << _map.Layer + 5;
			var hit = new RaycastHit ();
			var hitWall = Physics.Raycast (pos, dir.normalized, out hit, dir.magnitude, mask);
			if (hitWall == true) 
			{
				// On a wall hit, stops 0.6 units short of the hit point along the travel
				// direction; without a map, the destination is used unclamped.
				return hit.point - dir.normalized * 0.6f;
			} 

			return dest;
		}

		public void CallSetLootDestination(Vector3 pos, bool clampToMap)
		{
			if (NetworkManager.IsNetworkedGame) {
				Rpc ("SetLootDestination", SendOptions.All, pos, clampToMap);
			} else {
				SetLootDestination (pos, clampToMap);
			}
		}

		[OwnerRpc]
		protected void SetLootDestination(Vector3 pos, bool clampToMap)
		{
			if (clampToMap) {
				_dest = ClampMovementToMap (transform.position, pos);
			} else {
				_dest = pos;
			}
		}

		private void OnTriggerEnter(Collider c)
		{
			if (!AutoPickup) {
				return;
			}

			var player = c.GetComponent<Player> ();
			if (player == null) 
			{
				return;
			}

			// Only the peer responsible for this object starts collection, so a touch seen on
			// several peers is collected only once.
			if (NetworkManager.ResponsibleForObject (NetworkObj) ) 
			{
				CallLootCollect (player);
			}
		}

		public void CallLootCollect(Player player)
		{
			// The flag makes repeat calls, such as from a second trigger, return at once.
			if (_collected) {
				return;
			}
			_collected = true;

			CallPlayPickupEffects ();
			if (NetworkManager.IsNetworkedGame) {
				var networkedObj = player.GetNetworkedObject ();
				Rpc ("LootCollect", SendOptions.Server, networkedObj.ObjectId);
			} else {
				OnCollect (player);
			}		
		}

		protected void OnDestroy()
		{
			if (ShouldDoDestroy ()) {
				PlayPickupEffects ();
			}
		}

		protected void CallPlayPickupEffects()
		{
			if (NetworkManager.IsNetworkedGame) {
				Rpc ("PlayPickupEffects", SendOptions.All);
			} else {
				PlayPickupEffects ();
			}
		}

		[UncheckedRpc]
		protected void PlayPickupEffects()
		{
			// Particle effects are looked up in the catalog by name.
			if (OnPickupParticles != null) 
			{
				// play particle effect
				var particle = Catalog<ParticleData>.GetEntryByName(OnPickupParticles);
				var go = new GameObject (particle.Name);
				var dataParticles = go.AddComponent<DataDrivenParticleEffect> ();
				dataParticles.Data = particle;
				dataParticles.Play();
				go.SetLayer (gameObject.layer, false);
				go.transform.position = transform.position;
			}

			PlaySFXAtPosition (PickupSFX, 1f);
		}

		[UncheckedRpc]
		protected void LootCollect(uint winnerID)
		{
			OnCollect (winnerID);
		}

		protected abstract void OnCollect(Player player);
		protected abstract void OnCollect(uint winnerIfNetworked);

	}

}
