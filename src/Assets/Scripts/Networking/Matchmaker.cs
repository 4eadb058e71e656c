using System;
using System.Collections.Generic;

namespace Alsatix.Networking {
    public class CreateLobbyResults {
        public bool Successful;
        public ulong LobbyId;
        public Lobby Lobby;
    }

    public class FindLobbiesResults {
        public bool Successful;
        public uint NumResults;
        public List<Lobby> Lobbies;
    }

    // Creates and finds lobbies, reporting each through its event.
    public abstract class Matchmaker {
        public event Action<bool, CreateLobbyResults> OnLobbyCreated;
        public event Action<bool, FindLobbiesResults> OnFindLobbiesFinished;

        public abstract void CreateLobby(LobbyVisibility visibility = LobbyVisibility.Public, string version = "1.0");

        public abstract void FindLobbies(int maxResults = 100);

        public abstract void AddLobbyFilter(string key, string value);

        protected void NotifyLobbyCreatedListeners(bool success, CreateLobbyResults results) {
            OnLobbyCreated?.Invoke(success, results);
        }

        protected void NotifyFindLobbiesListeners(bool success, FindLobbiesResults results) {
            OnFindLobbiesFinished?.Invoke(success, results);
        }
    }
}
