/*
 * Drives a dropped loot object in the world. It takes its look and behaviour from a Loot catalog
 * entry, drifts to its landing spot or flies toward a chosen player, and applies its effect when
 * collected. In networked games the Call methods send RPCs carrying loot names and player ids
 * rather than objects, and the receiving side resolves those again; otherwise the Call methods run
 * the local versions directly.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Alsatix.Monocles
{
	public class LootPickup : Lootable
	{
		
		private Player _toFlyTo;
		public SpriteAnimator Anim;
		public Alsatix.Monocles.Loot LootInfo;
		public GameObject HighlightObject;
		public SpriteRenderer HighlightSprite;
		public List<UnityEngine.Color> TierColors;
		public List<string> TierParticles;

		void Update()
		{
			// Once a target player is set, the pickup follows that player every frame at rate 7 ×
			// deltaTime and no longer settles toward its own destination.
			if (_toFlyTo != null) {
				transform.position = Vector3.Slerp(transform.position, _toFlyTo.transform.position, Time.deltaTime * 7f);
			} else {
				UpdatePositionIfNecessary ();		
			}
		}

		public void CallSetLootInfo(string loot)
		{
			if (Networking.NetworkManager.IsNetworkedGame) {
				Rpc ("SetLootInfo", Networking.SendOptions.All, loot);
			} else {
				SetLootInfo (loot);
			}
		}

		[Networking.OwnerRpc]
		protected void SetLootInfo(string lootName)
		{
			var info = Catalog<Loot>.GetEntryByName (lootName);
			SetLootInfo (info);
		}

		/// <summary>
		/// Requires ShopItem and SphereCollider components on the same object, since cost and
		/// pickup radius are copied onto them.
		/// </summary>
		private void SetLootInfo(Loot info)
		{
			LootInfo = info;
			PickupSFX = info.PickupSFX;

			AutoPickup = info.AutoPickup;

			ShopItem shopItem = GetComponent<ShopItem> ();
			shopItem.Cost = info.Cost;

			SphereCollider sphereCollider = GetComponent<SphereCollider> ();
			sphereCollider.radius = info.Radius;
			if (!string.IsNullOrEmpty (info.SpriteName)) {
				Sprite.sprite = SpriteCatalog.Instance.GetSprite(info.SpriteName);
			}
			if (!string.IsNullOrEmpty (info.AnimationName)) {
				var anim = Catalog<SpriteAnimation>.GetEntryByName (info.AnimationName);
				Anim.AnimationList = new List<SpriteAnimation> ();
				Anim.AnimationList.Add (anim);
				Anim.ToPlay = anim;
				Anim.Play ();
			} 

			if (info.Attachments != null) {
				foreach(var attachment in info.Attachments) {
					attachment.SpawnAttachment (gameObject);
				}
			}

			// TierColors and TierParticles are indexed by the tier's integer value, so both lists
			// need an entry at every tier index in use; None hides the highlight instead.
			if (info.Tier == LootTier.None) {
				HighlightObject.SetActive (false);
			} else {
				HighlightObject.SetActive (true);
				HighlightSprite.color = TierColors [(int)info.Tier];
				var particle = Catalog<ParticleData>.GetEntryByName (TierParticles [(int)info.Tier]);
				// The particle child sits 0.4 units above the highlight and keeps the highlight's
				// local space.
				GameObject go = new GameObject ("particles");
				go.transform.SetParent (HighlightObject.transform, false);
				go.transform.localPosition = new Vector3 (0, 0.4f, 0);
				var dataParticle = go.AddComponent<DataDrivenParticleEffect> ();
				dataParticle.Data = particle;
			}
		}

		protected override void OnCollect (Player player)
		{
			switch (LootInfo.LootType) {
			case LootType.Gun:
				player.Inventory.CallAddGun (LootInfo.GunType);
				break;
			case LootType.Coins:
				// Coins go to every living player, not only to the one who collected them.
				AddCoinsToAllPlayers (LootInfo.CoinAmount);
				break;
			case LootType.Health:
				// Health is the player's health-pickup stat applied to a base of 1, multiplied by
				// HealthAmount and rounded up. For example, a stat of 1.5 with HealthAmount 3
				// gives 4.5, so the player heals 5.
				var realAmount = player.GetModifiedStat (1f, EffectStatOptions.HealthPickup);
				var destroyable = player.GetDestroyable ();
				destroyable.CallAddHealth (Mathf.CeilToInt(realAmount * LootInfo.HealthAmount));
				break;
			case LootType.Relic:
				player.CallAddRelic (LootInfo.RelicType);
				break;
			case LootType.Item:
				player.CallAddItem (LootInfo.ItemType);
				break;
			}

			Object.Destroy (gameObject);
		}

		protected void AddCoinsToAllPlayers(int amount)
		{
			var players = BetterTags.TagSystem.AllGameObjectsForTag ("player");
			for (int i = 0; i < players.Count; i++) {
				var playerGo = players [i];
				var p = playerGo.GetComponent<Player> ();
				if (p.IsDead) {
					continue;
				}

				p.CallAddCoins (amount, true);
			}
		}

		protected override void OnCollect (uint winnerIfNetworked)
		{
			// The id is the collecting player's object id sent by CallLootCollect; it is resolved
			// back to the player before the effect applies.
			var networkedObj = Networking.NetworkManager.FindNetworkedObject (winnerIfNetworked);
			var player = networkedObj.GetComponent<Player> ();
			OnCollect (player);
			Networking.NetworkManager.Destroy (gameObject);
		}

		public void CallFlyToPlayer(Player p)
		{
			// Only the server broadcasts in a networked game, so a client calling this does
			// nothing; the player is identified by the owner id of their networked object.
			if (Networking.NetworkManager.IsNetworkedGame) {
				if (Networking.NetworkManager.IsServer) {
					Rpc ("FlyToPlayer", Networking.SendOptions.All, p.GetNetworkedObject ().OwnerId);
				}
			} else {
				FlyToPlayer (p);
			}
		}

		[Networking.OwnerRpc]
		protected void FlyToPlayer(ulong ownerId)
		{
			var allPlayers = BetterTags.TagSystem.AllGameObjectsForTag ("player");
			foreach(var player in allPlayers) {
				var netObj = player.GetComponent <Networking.NetworkedObject> ();
				if (netObj.OwnerId == ownerId) {
					var p = player.GetComponent<Player> ();
					FlyToPlayer (p);
					return;
				}
			}
		}

		private void FlyToPlayer(Player p)
		{
			// The first target wins, and later requests are ignored, so the pickup never switches
			// players mid-flight.
			if (_toFlyTo != null) {
				return;
			}

			_toFlyTo = p;
		}
			

	}
}
