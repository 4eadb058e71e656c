// Stand-in for Steam: lobbies, kept in the folder the games on this machine share (see SteamHost).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks {
    public static class SteamMatchmaking {
        static int _resultCount = 50;
        static readonly Dictionary<string, string> _stringFilters = new Dictionary<string, string>();
        static List<ulong> _lastList = new List<ulong>();

        public static SteamAPICall_t CreateLobby(ELobbyType type, int maxMembers) {
            ulong me = SteamHost.Me;
            ulong id = SteamHost.Locked(() => {
                LobbyRecord lobby = new LobbyRecord { Id = SteamHost.NextLobbyId(), Owner = me, MemberLimit = maxMembers, Type = type };
                lobby.Members.Add(me);
                SteamHost.SaveLobby(lobby);
                return lobby.Id;
            });
            return SteamAPI.Call(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
        }

        // A refused entry (no such lobby, not joinable or full) completes with an error response.
        public static SteamAPICall_t JoinLobby(CSteamID lobbyId) {
            ulong me = SteamHost.Me;
            LobbyRecord joined = SteamHost.Locked(() => {
                LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
                if (lobby == null || !lobby.Members.Contains(me) && (!lobby.Joinable || lobby.Members.Count >= lobby.MemberLimit)) {
                    return null;
                }
                if (!lobby.Members.Contains(me)) {
                    lobby.Members.Add(me);
                    SteamHost.SaveLobby(lobby);
                }
                return lobby;
            });
            EChatRoomEnterResponse response = joined == null ? EChatRoomEnterResponse.k_EChatRoomEnterResponseError : EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            SteamAPICall_t call = SteamAPI.Call(new LobbyEnter_t { m_EChatRoomEnterResponse = (uint)response });
            if (joined != null) {
                SteamHost.Post(me, new LobbyDataUpdate_t { m_ulSteamIDLobby = joined.Id, m_ulSteamIDMember = joined.Id, m_bSuccess = 1 });
                SteamHost.PostToMembers(joined, ChatUpdate(joined.Id, me, EChatMemberStateChange.k_EChatMemberStateChangeEntered), me);
            }
            return call;
        }

        public static void LeaveLobby(CSteamID lobbyId) {
            ulong me = SteamHost.Me;
            LobbyRecord left = SteamHost.Locked(() => {
                LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
                if (lobby == null || !lobby.Members.Remove(me)) {
                    return null;
                }
                if (lobby.Owner == me && lobby.Members.Count > 0) {
                    lobby.Owner = lobby.Members[0];
                }
                SteamHost.SaveLobby(lobby);
                return lobby;
            });
            if (left != null) {
                SteamHost.PostToMembers(left, ChatUpdate(left.Id, me, EChatMemberStateChange.k_EChatMemberStateChangeLeft));
            }
        }

        static LobbyChatUpdate_t ChatUpdate(ulong lobby, ulong user, EChatMemberStateChange change) {
            return new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDUserChanged = user, m_ulSteamIDMakingChange = user, m_rgfChatMemberStateChange = (uint)change };
        }

        // Changes a lobby the current user owns; false if it does not.
        static LobbyRecord Change(CSteamID lobbyId, Action<LobbyRecord> change) {
            ulong me = SteamHost.Me;
            return SteamHost.Locked(() => {
                LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
                if (lobby == null || lobby.Owner != me) {
                    return null;
                }
                change(lobby);
                SteamHost.SaveLobby(lobby);
                return lobby;
            });
        }

        public static bool SetLobbyType(CSteamID lobbyId, ELobbyType type) {
            return Change(lobbyId, l => l.Type = type) != null;
        }

        public static bool SetLobbyJoinable(CSteamID lobbyId, bool joinable) {
            return Change(lobbyId, l => l.Joinable = joinable) != null;
        }

        public static bool SetLobbyData(CSteamID lobbyId, string key, string value) {
            LobbyRecord lobby = Change(lobbyId, l => l.Data[key] = value);
            if (lobby != null) {
                SteamHost.PostToMembers(lobby, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.Id, m_ulSteamIDMember = lobby.Id, m_bSuccess = 1 });
            }
            return lobby != null;
        }

        public static string GetLobbyData(CSteamID lobbyId, string key) {
            LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
            string value;
            return lobby != null && lobby.Data.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static CSteamID GetLobbyOwner(CSteamID lobbyId) {
            LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
            return new CSteamID(lobby == null ? 0 : lobby.Owner);
        }

        public static int GetLobbyMemberLimit(CSteamID lobbyId) {
            LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
            return lobby == null ? 0 : lobby.MemberLimit;
        }

        public static int GetNumLobbyMembers(CSteamID lobbyId) {
            LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
            return lobby == null ? 0 : lobby.Members.Count;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID lobbyId, int index) {
            LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
            return new CSteamID(lobby == null || index < 0 || index >= lobby.Members.Count ? 0 : lobby.Members[index]);
        }

        public static bool SendLobbyChatMsg(CSteamID lobbyId, byte[] body, int size) {
            ulong me = SteamHost.Me;
            int chatId = -1;
            LobbyRecord lobby = SteamHost.Locked(() => {
                LobbyRecord l = SteamHost.LoadLobby(lobbyId.m_SteamID);
                if (l == null || !l.Members.Contains(me)) {
                    return null;
                }
                chatId = l.Chat.Count;
                l.Chat.Add(new ChatEntry { User = me, Text = body.Take(size).ToArray() });
                SteamHost.SaveLobby(l);
                return l;
            });
            if (lobby != null) {
                SteamHost.PostToMembers(lobby, new LobbyChatMsg_t {
                    m_ulSteamIDLobby = lobby.Id, m_ulSteamIDUser = me, m_eChatEntryType = (byte)EChatEntryType.k_EChatEntryTypeChatMsg, m_iChatID = (uint)chatId
                });
            }
            return lobby != null;
        }

        public static int GetLobbyChatEntry(CSteamID lobbyId, int chatId, out CSteamID user, byte[] data, int size, out EChatEntryType type) {
            LobbyRecord lobby = SteamHost.LoadLobby(lobbyId.m_SteamID);
            if (lobby == null || chatId < 0 || chatId >= lobby.Chat.Count) {
                user = default(CSteamID);
                type = EChatEntryType.k_EChatEntryTypeInvalid;
                return 0;
            }
            ChatEntry entry = lobby.Chat[chatId];
            int count = Math.Min(size, entry.Text.Length);
            Array.Copy(entry.Text, data, count);
            user = new CSteamID(entry.User);
            type = EChatEntryType.k_EChatEntryTypeChatMsg;
            return count;
        }

        public static void AddRequestLobbyListResultCountFilter(int maxResults) {
            _resultCount = maxResults;
        }

        public static void AddRequestLobbyListStringFilter(string key, string value, ELobbyComparison comparison) {
            _stringFilters[key] = value;
        }

        // Lists the public, joinable lobbies that match the filters added since the last request.
        public static SteamAPICall_t RequestLobbyList() {
            _lastList = SteamHost.AllLobbies()
                .Where(l => l.Type == ELobbyType.k_ELobbyTypePublic && l.Joinable)
                .Where(l => _stringFilters.All(f => l.Data.TryGetValue(f.Key, out string v) && v == f.Value))
                .Take(_resultCount).Select(l => l.Id).ToList();
            _stringFilters.Clear();
            _resultCount = 50;
            return SteamAPI.Call(new LobbyMatchList_t { m_nLobbiesMatching = (uint)_lastList.Count });
        }

        public static CSteamID GetLobbyByIndex(int index) {
            return new CSteamID(index >= 0 && index < _lastList.Count ? _lastList[index] : 0);
        }
    }
}
