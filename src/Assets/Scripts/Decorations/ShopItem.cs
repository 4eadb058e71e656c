/*
 * Sells one loot item for coins. When marked as requiring purchase, the loot stops auto-pickup,
 * and a purchase takes Cost from the buyer and hands the loot over, either directly offline or
 * through a server RPC online.
 */
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles {
	public class ShopItem : MonocleBehavior {
		public int Cost;
		public Lootable LootItem;
		public bool RequiresPurchase;

		/// <summary>
		/// Set once by OnPurchase, and blocks any second sale of this item.
		/// </summary>
		bool _purchased;

		public void CallSetRequiresPurchase(bool val) {
			if(NetworkManager.IsNetworkedGame) {
				Rpc("SetRequiresPurchase", SendOptions.All, new object[] { val });
			}
			else {
				SetRequiresPurchase(val);
			}
		}

		[ServerRpc]
		void SetRequiresPurchase(bool val) {
			RequiresPurchase = val;
			// False only clears the flag; the collider and AutoPickup are left as they are.
			if(val) {
				LootItem.AutoPickup = false;
				SphereCollider coll = LootItem.GetComponent<SphereCollider>();
				coll.radius = 1.4f;
				coll.center = new Vector3(0f, -0.5f, 0f);
			}
		}

		public bool CallPurchase(Player p) {
			if(_purchased) {
				return false;
			}

			int playerCoins = p.Inventory.Coins;

			if(Cost <= playerCoins) {
				if(NetworkManager.IsNetworkedGame) {
					Rpc("Purchase", SendOptions.Server, new object[] { p.GetNetworkedObject().ObjectId });
				}
				else {
					OnPurchase(p);
				}
				// True means the purchase was run or sent to the server, not that the coins were
				// already taken.
				return true;
			}

			return false;
		}

		[UncheckedRpc]
		void Purchase(uint playerId) {
			NetworkedObject netObj = NetworkManager.FindNetworkedObject(playerId);
			Player p = netObj.GetComponent<Player>();
			OnPurchase(p);
		}

		void OnPurchase(Player p) {
			if(_purchased) {
				return;
			}

			_purchased = true;

			p.CallAddCoins(-Cost, true);
			LootItem.CallLootCollect(p);
		}
	}
}
