/*
 * Wraps Steam matchmaking for creating and searching lobbies. CreateLobby and FindLobbies start
 * asynchronous Steam calls and bind their handles to CallResult objects. Those callbacks build
 * result objects and pass them to the base class's listener notifications. A created lobby gets
 * the host's persona name under "title" and the requested version under "version", and found
 * lobbies read "title" back. Filters from AddLobbyFilter must be added before FindLobbies, because
 * Steam applies pending filters to the next lobby list request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Networking.Steam
{
    public class SteamMatchmaker : Matchmaker
	{
        private Steamworks.CallResult<Steamworks.LobbyCreated_t> _createLobbyFinished;
        private Steamworks.CallResult<Steamworks.LobbyMatchList_t> _listLobbyFinished;

        private string _version = "1.0";

		public override void CreateLobby( LobbyVisibility visibility = LobbyVisibility.Public, string version = "1.0" )
		{
            Steamworks.ELobbyType lobbyType = ConvertVisibility(visibility);

            // Lobbies are created with a member limit of 4.
            Steamworks.SteamAPICall_t handle = Steamworks.SteamMatchmaking.CreateLobby(lobbyType, 4);
            // Kept for OnCreateLobbyFinished, which writes it into the lobby data once Steam
            // answers.
            _version = version;
            // One CallResult is reused across calls, so a newer request rebinds it to the newest
            // handle.
            if (_createLobbyFinished == null)
            {
                _createLobbyFinished = new Steamworks.CallResult<Steamworks.LobbyCreated_t>();
            }

            _createLobbyFinished.Set(handle, OnCreateLobbyFinished);
		}

        Steamworks.ELobbyType ConvertVisibility( LobbyVisibility toConvert )
        {
            switch (toConvert)
            {
                case LobbyVisibility.FriendsOnly:
                    return Steamworks.ELobbyType.k_ELobbyTypeFriendsOnly;

                case LobbyVisibility.Private:
                    return Steamworks.ELobbyType.k_ELobbyTypePrivate;

                // Public and any other value that is not FriendsOnly or Private map to a public
                // lobby.
                default:
                    return Steamworks.ELobbyType.k_ELobbyTypePublic;
            }
        }

        public override void FindLobbies( int maxResults = 100 )
        {
            Steamworks.SteamMatchmaking.AddRequestLobbyListResultCountFilter(maxResults);
            Steamworks.SteamAPICall_t handle = Steamworks.SteamMatchmaking.RequestLobbyList();
            if (_listLobbyFinished == null)
            {
                _listLobbyFinished = new Steamworks.CallResult<Steamworks.LobbyMatchList_t>();
            }

            _listLobbyFinished.Set(handle, FindLobbiesFinished);
        }

        public override void AddLobbyFilter( string key, string value )
        {
            Steamworks.SteamMatchmaking.AddRequestLobbyListStringFilter(key, value, Steamworks.ELobbyComparison.k_ELobbyComparisonEqual);
        }

		void OnCreateLobbyFinished( Steamworks.LobbyCreated_t evt, bool err )
		{
            // Success depends only on the Steam result code being OK.
            bool successful = evt.m_eResult == Steamworks.EResult.k_EResultOK;

			CreateLobbyResults res = new CreateLobbyResults {
                Successful = successful,
                LobbyId = evt.m_ulSteamIDLobby
            };

            if (successful)
            {
                SteamLobby newLobby = new SteamLobby(evt.m_ulSteamIDLobby);
                newLobby.InitializeCreatedLobby();
                res.Lobby = newLobby;
            }

            Steamworks.CSteamID id = new Steamworks.CSteamID(evt.m_ulSteamIDLobby);
            Steamworks.SteamMatchmaking.SetLobbyData(id, "title", Steamworks.SteamFriends.GetPersonaName());
            Steamworks.SteamMatchmaking.SetLobbyData(id, "version", _version);

			NotifyLobbyCreatedListeners(successful, res);
		}

		void FindLobbiesFinished( Steamworks.LobbyMatchList_t evt, bool bIOFailure )
		{
            // Zero matching lobbies counts as unsuccessful and gives an empty list.
            bool successful = evt.m_nLobbiesMatching != 0;

			FindLobbiesResults res = new FindLobbiesResults {
                Successful = successful,
                NumResults = evt.m_nLobbiesMatching,
                Lobbies = new List<Lobby>((int)evt.m_nLobbiesMatching)
            };

            int num = (int)evt.m_nLobbiesMatching;
            for (int i = 0; i < num; ++i)
            {
                // Index i refers to the results of the latest lobby list request.
                Steamworks.CSteamID lobbyId = Steamworks.SteamMatchmaking.GetLobbyByIndex(i);
                res.Lobbies.Add(CreateLobbyObject(lobbyId));
            }

			NotifyFindLobbiesListeners(successful, res);
		}

        Lobby CreateLobbyObject( Steamworks.CSteamID id )
        {
            SteamLobby newLobby = new SteamLobby(id.m_SteamID);
            // MaxPlayers, NumPlayers and Title come from Steam's data for the listed lobby; Title
            // reads the "title" key that OnCreateLobbyFinished sets.
            newLobby.MaxPlayers = Steamworks.SteamMatchmaking.GetLobbyMemberLimit(id);
            newLobby.NumPlayers = Steamworks.SteamMatchmaking.GetNumLobbyMembers(id);
            newLobby.Title = Steamworks.SteamMatchmaking.GetLobbyData(id, "title");

            return newLobby;
        }

    }
}
