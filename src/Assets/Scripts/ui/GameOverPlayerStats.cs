/*
 * Fills one player's slot on the game-over screen with kill, death and coin counts, plus the
 * character's sample sprite recoloured with that player's palette; the slot is hidden when no
 * player exists at PlayerIdx.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
	public class GameOverPlayerStats : MonoBehaviour
	{
		public int PlayerIdx;

		public GameObject Root;
		public UI2DSprite PlayerSprite;
		public UILabel KillsLabel;
		public UILabel DeathsLabel;
		public UILabel CoinsLabel;
		
		public void ShowIfNeeded()
		{
			var pgi = PersistentGameInfo.Instance;
			// Slots past the number of joined players are hidden instead of filled.
			PlayerInfo pinfo = PlayerIdx < pgi.Players.Count ? pgi.Players[PlayerIdx] : null;
			
			if( pinfo == null ) { SetVisible(false); return; }
			
			UpdateInfo();
			SetVisible(true);
		}
		
		private void UpdateLabels(PlayerStats statsForPlayer)
		{
			// A player with no recorded stats shows zeros.
			if(statsForPlayer != null)
			{
				KillsLabel.text = statsForPlayer.Kills.ToString();
				DeathsLabel.text = statsForPlayer.Deaths.ToString();
				CoinsLabel.text = statsForPlayer.Coins.ToString();
			}
			else
			{
				KillsLabel.text = "0";
				DeathsLabel.text = "0";
				CoinsLabel.text = "0";
			}
		}
		
		private void UpdateInfo()
		{
			PlayerStats statsForPlayer = GameStats.GetInfoForPlayer(PlayerIdx);
			UpdateLabels(statsForPlayer);
			
			// patch in sprites based on player info and catalog
			PlayerInfo pinfo = PersistentGameInfo.Instance.Players[PlayerIdx];
			
			CharacterCatalog catalog = CatalogManager.Instance.CharacterCatalog;
			CharacterCatalogEntry ccEntry = catalog.GetAllInfo(pinfo.PrefabToUse);
			
			Material mat = PlayerSprite.material;
			PlayerSprite.sprite2D = ccEntry.SampleSprite;
			// The palette is picked by slot index, so the character entry needs at least
			// PlayerIdx+1 palettes.
			mat.SetTexture("_PaletteImage", ccEntry.Palettes[PlayerIdx]);
		}
		
		public void SetVisible(bool val)
		{
			Root.SetActive(val);
		}
		
		/// <summary>
		/// Labels refresh every frame while the slot is shown, so stats that change after the
		/// screen opens still appear.
		/// </summary>
		void Update() 
		{
			if( Root.activeSelf )
			{
				PlayerStats statsForPlayer = GameStats.GetInfoForPlayer(PlayerIdx);
				UpdateLabels(statsForPlayer);
			}
		}
	}
}
