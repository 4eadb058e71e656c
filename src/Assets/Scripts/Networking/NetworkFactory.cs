using Alsatix.Networking.Steam;

namespace Alsatix.Networking {
    public static class NetworkFactory {
        private static Matchmaker _matchmaker;

        public static Matchmaker GetMatchmaker() {
            if (_matchmaker == null) {
                _matchmaker = new SteamMatchmaker();
            }

            return _matchmaker;
        }
    }
}
