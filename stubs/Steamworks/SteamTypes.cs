// Stand-in for Steam (Steamworks.NET): the ids, handles, enums and callback structs the game reads.
using System;

namespace Steamworks {
    public struct CSteamID : IEquatable<CSteamID> {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public bool IsValid() { return m_SteamID != 0; }

        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object obj) { return obj is CSteamID other && Equals(other); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
    }

    public struct SteamAPICall_t {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong handle) { m_SteamAPICall = handle; }
    }

    public struct CGameID {
        public ulong m_GameID;
        public CGameID(ulong id) { m_GameID = id; }
    }

    public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2 }
    public enum ELobbyComparison { k_ELobbyComparisonEqual = 0 }
    public enum EP2PSend { k_EP2PSendUnreliable = 0, k_EP2PSendReliable = 2 }
    public enum EP2PSessionError { k_EP2PSessionErrorNotRunningApp = 1 }
    public enum EResult { k_EResultOK = 1 }
    public enum EChatMemberStateChange { k_EChatMemberStateChangeEntered = 1, k_EChatMemberStateChangeLeft = 2 }
    public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseError = 5 }
    public enum EChatEntryType { k_EChatEntryTypeInvalid = 0, k_EChatEntryTypeChatMsg = 1 }
    [Flags] public enum EFriendFlags { k_EFriendFlagImmediate = 4 }

    public struct LobbyCreated_t {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyMatchList_t {
        public uint m_nLobbiesMatching;
    }

    public struct LobbyEnter_t {
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyDataUpdate_t {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
        public byte m_bSuccess;
    }

    public struct LobbyChatUpdate_t {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUserChanged;
        public ulong m_ulSteamIDMakingChange;
        public uint m_rgfChatMemberStateChange;
    }

    public struct LobbyChatMsg_t {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUser;
        public byte m_eChatEntryType;
        public uint m_iChatID;
    }

    public struct P2PSessionRequest_t {
        public CSteamID m_steamIDRemote;
    }

    public struct P2PSessionConnectFail_t {
        public CSteamID m_steamIDRemote;
        public byte m_eP2PSessionError;
    }

    public struct FriendGameInfo_t {
        public CGameID m_gameID;
        public CSteamID m_steamIDLobby;
    }
}
