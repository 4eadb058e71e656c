using Steamworks;

namespace Alsatix.Networking.Steam {
    public class SteamChatMessage : ChatMessage {
        private CSteamID _playerSteamId;

        public SteamChatMessage() {
        }

        public CSteamID GetSteamId() {
            if (_playerSteamId == default(CSteamID)) {
                _playerSteamId = new CSteamID(PlayerId);
            }

            return _playerSteamId;
        }

        public override string GetPlayerName() {
            return SteamFriends.GetFriendPersonaName(GetSteamId());
        }
    }
}
