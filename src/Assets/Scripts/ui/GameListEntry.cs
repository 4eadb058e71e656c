/*
 * Shows one lobby as a row in an online lobby list: title, player count and a friend-colour tint,
 * all refreshed whenever the lobby reports new info, with a background sprite that marks the
 * selected row.
 */
using UnityEngine;

using Alsatix.Networking;

namespace Alsatix.Monocles
{
	public class GameListEntry : MonoBehaviour
	{
		private bool _isFriendGame;
	
		public OnlineLobbyList Parent;
		public UILabel GameName;
		public UILabel JoinCount;
		public Lobby Lobby;
		public UISprite SelectedBG;
		public Color FriendColor;
		public Color DefaultColor;
	
    	void Start() 
		{
			SetSelected(false);
		}
		
		public void ConfigWithData( Lobby lobby, bool isFriendGame )
		{
			Lobby = lobby;
			// Subscribing keeps the labels in step with later lobby updates.
			lobby.OnNewLobbyInfo += Lobby_OnNewLobbyInfo;
			
			_isFriendGame = isFriendGame;
			UpdateInfo();
		}

		private void Lobby_OnNewLobbyInfo (Lobby lobby)
		{
			UpdateInfo();
		}
		
		private void UpdateInfo()
		{
			GameName.text = Lobby.Title;
			// Renders as current/max, so 3 of 8 players gives "3/8".
			JoinCount.text = string.Format("{0}/{1}",Lobby.NumPlayers, Lobby.MaxPlayers);
			
			GameName.color = _isFriendGame ? FriendColor : DefaultColor;
			JoinCount.color = _isFriendGame ? FriendColor : DefaultColor;
		}
		
		public void OnSelection()
		{
			Parent.SetSelection(Lobby);
			SetSelected(true);
		}
		
		public void SetSelected(bool val)
		{
			SelectedBG.alpha = val ? 1 : 0;
		}
	}
}
