/*
 * Holds one shop item on a table. ShowItem tags the item with the table's shop tag, places it on
 * the attach point through SetItem and marks it for purchase. Die throws the item to a random
 * nearby spot before destroying the table, and destruction may spawn explosion and particle
 * effects on the table's layer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Alsatix.Networking;
using BetterTags;

namespace Alsatix.Monocles {
	public class ShopTable : MonocleBehavior {
		public GameObject DeathExplosionPrefab;
		public GameObject DeathParticlesPrefab;

		public GameObject Item;
		public GameObject ItemAttachPoint;

		void OnDestroy() {
			if(ShouldDoDestroy()) {
				CreateExplosion();
			}
		}

		void CreateExplosion() {
			GameObject go;
			
			if(DeathExplosionPrefab != null) {
				go = Instantiate(DeathExplosionPrefab, transform.position, Quaternion.identity);
				go.SetLayer(gameObject.layer, false);
			}
			if(DeathParticlesPrefab != null) {
				go = Instantiate(DeathParticlesPrefab, transform.position, Quaternion.identity);
				go.SetLayer(gameObject.layer, false);
			}
		}

		public void ShowItem(GameObject itemGO) {
			MonocleBehavior itemObj = itemGO.GetComponent<MonocleBehavior>();

			itemObj.CallSetLayerRecursively(gameObject.layer);
			itemObj.CallSetParent(gameObject.GetPrimaryTag());
			string shopTag = GetShopTag();
			// A table tagged "shop_3" gives "shop_3_item"; with no shop tag the null formats as
			// empty, giving "_item".
			string toSet = string.Format("{0}_item", shopTag);
			itemObj.CallAddTag(toSet);

			CallSetItem(toSet);

			ShopItem shopComponent = itemGO.GetComponent<ShopItem>();
			shopComponent.CallSetRequiresPurchase(true);
		}

		public void CallSetItem(string tag) {
			// When the game is networked but this peer is not responsible for the object, SetItem
			// runs only locally.
			if(NetworkManager.IsNetworkedGame && NetworkManager.ResponsibleForObject(NetworkObj)) {
				Rpc("SetItem", SendOptions.All, new object[] { tag });
			}
			else {
				SetItem(tag);
			}
		}

		public string GetShopTag() {
			List<string> tags = gameObject.GetComponent<Tag>().m_tagList;
			foreach(string s in tags) {
				if(s.StartsWith("shop_")) {
					return s;
				}
			}
			return null;
		}

		[ServerRpc]
		void SetItem(string tag) {
			Item = TagSystem.GameObjectForTag(tag);
			// The item is reparented under the props group of the zone matching this table's
			// layer, then placed and held at the attach point.
			string parentTag = Zone.ToTag(gameObject.layer) + "_props";
			Item.GetComponent<Lootable>().CallSetParent(parentTag);
			Item.transform.position = ItemAttachPoint.transform.position;
			Item.GetComponent<Lootable>().CallSetLootDestination(ItemAttachPoint.transform.position, false);
		}

		void OnHit(HitData hd) {

		}

		protected void OnFalseHit() {
		}

		void Die() {
			// The item is thrown clear first, while Item still refers to it.
			EjectItem();
			if(NetworkManager.IsNetworkedGame) {
				NetworkManager.Destroy(gameObject);
			}
			else {
				Destroy(gameObject);
			}
		}

		void EjectItem() {
			if(Item == null) {
				return;
			}

			Lootable looty = Item.GetComponent<Lootable>();
			// insideUnitCircle is 2D, so the push lies in the XY plane: direction (0.6, 0.8) at
			// distance 1.5 moves the item by (0.9, 1.2, 0).
			looty.CallSetLootDestination(looty.transform.position + (Vector3) UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(.5f, 2f), true);
		}
	}
}
