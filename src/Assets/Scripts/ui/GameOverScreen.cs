/*
 * Runs the end-of-game panel: it shows per-player stats, offers restart only to the host or in an
 * offline game, and on restart or exit submits stats and loads the next scene. In networked games,
 * showing the panel and loading a level are sent to every peer over RPC.
 */
using UnityEngine;

using Alsatix.Networking;

namespace Alsatix.Monocles
{
	public class GameOverScreen : NetworkedComponent
	{
		public GameObject MultiPlayerRoot;
		public UIButton RestartButton;
		public UILabel WaitingLabel;
		
		public GameOverPlayerStats[] PlayerStats;
		
		public void CallShow()
		{
			if( NetworkManager.IsNetworkedGame ) Rpc("Show", SendOptions.All);
			else Show();
		}
		
		[UncheckedRpc]
		private void Show()
		{
			// Clients in a networked game cannot restart; they see the waiting label instead.
			bool showRestart = !NetworkManager.IsNetworkedGame || NetworkManager.IsServer;
			RestartButton.isEnabled = showRestart;
			RestartButton.gameObject.SetActive(showRestart);
			
			WaitingLabel.gameObject.SetActive(!showRestart);
			
			MultiPlayerRoot.SetActive(true);
			
			for( int i = 0; i < PlayerStats.Length; i++ )
				PlayerStats[i].ShowIfNeeded();
		}
		
		public void Hide()
		{
			MultiPlayerRoot.SetActive(false);
		}
		
		public void OnMainMenu()
		{
			GameStats.SubmitStats();
			
			NetworkManager.InLevelLoad = true;
			Application.LoadLevel("title_screen");
		}
		
		public void OnRestart()
		{
			GameStats.SubmitStats();
				
			Debug.Log("OnRestart");
			Hide();
			
			// reset health and stuff and go to the first level
			PersistentGameInfo.Instance.CallResetGameState();
			PersistentGameInfo.Instance.CallSetCurrentZone("airship");

			LoadRelevantScene();
		}
		
		private void LoadRelevantScene()
		{
			// Game types other than local and network multiplayer load nothing here.
			switch(PersistentGameInfo.Instance.GameType)
			{
				case GameType.LocalMP:
					CallLoadLevel("local_multiplayer");
					break;
				case GameType.NetworkMP:
					CallLoadLevel("multiplayer_game");
					break;
			}
		}
		
		public void CallLoadLevel(string toLoad)
		{
			// Sent to all peers so every machine loads the same scene.
			if( NetworkManager.IsNetworkedGame )
				Rpc("GameOverScreenLoadLevel", SendOptions.All, toLoad);
			else
				GameOverScreenLoadLevel(toLoad);
		}
		
		[UncheckedRpc]
		private void GameOverScreenLoadLevel(string toLoad)
		{
			NetworkManager.LoadLevel(toLoad);
		}
	}
}
