using InControl;
using System;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class PurchaseDialog : MonoBehaviour 
	{
		ShopItem _item;
		
		public UILabel CoinLabel;
		public UILabel CostLabel;
		public UILabel NameLabel;
		public GameObject ButtonIndicator;
		public Player Player;
		
		// so we don't have to worry about scale directly, just move it offscreen to hide
		public GameObject UIRoot;
		
		public void Show(ShopItem toShow)
		{
			_item = toShow;
			CostLabel.text = _item.Cost.ToString();
			CoinLabel.text = Player.Inventory.Coins.ToString();
			
			// ShopItem.LootItem is expected to be a LootPickup.
			var relic = _item.LootItem as LootPickup;
			NameLabel.text = relic.LootInfo.VisibleName.ToUpperInvariant();
			
			// gray out if can't be bought
			bool canBuy = (_item.Cost <= Player.Inventory.Coins);
			CostLabel.color = (canBuy) ? Color.white : Color.red;
			CoinLabel.color = (canBuy) ? Color.white : Color.red;
			
			UIRoot.SetActive(true);
			ButtonIndicator.SetActive(true);
		}
		
		public void Hide()
		{
			_item = null;
			if(UIRoot.activeSelf)
				UIRoot.SetActive(false);
			
			if(ButtonIndicator.activeSelf)
				ButtonIndicator.SetActive(false);
		}
		
		void Update()
		{
			UpdateScaleForOrientation();
		}
		
		void UpdateScaleForOrientation()
		{
			if(gameObject.activeSelf)
			{
				// Copies the player's x scale, so the dialog mirrors with the player's facing.
				Vector3 playerScale = Player.transform.localScale;
				Vector3 saleScale = transform.localScale;
				saleScale.x = playerScale.x;
				transform.localScale = saleScale;
				
				var currPos = transform.localPosition;
				// relative to player -> keep on the side the player faces
				currPos.x = Mathf.Abs(currPos.x) * Mathf.Sign(saleScale.x);
				transform.localPosition = currPos;
			}
		}
	}
}
