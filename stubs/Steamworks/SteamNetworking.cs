// Stand-in for Steam: P2P packets between the users of the games on this machine, one file per packet
// in the receiver's packet inbox (see SteamHost). Nothing is lost or reordered, unreliable sends included.
// Packets are read once the receiver has a session with the sender (accepted, or it sent to them first).
using System;
using System.IO;
using System.Linq;

namespace Steamworks {
    public static class SteamNetworking {
        public static bool SendP2PPacket(CSteamID remote, byte[] data, uint size, EP2PSend sendType, int channel = 0) {
            ulong me = SteamHost.Me;
            if (!SteamHost.IsKnownUser(remote.m_SteamID)) {
                if (SteamHost.FailedSessions.Add((me, remote.m_SteamID))) {
                    SteamHost.Post(me, new P2PSessionConnectFail_t { m_steamIDRemote = remote, m_eP2PSessionError = (byte)EP2PSessionError.k_EP2PSessionErrorNotRunningApp });
                }
                return false;
            }
            SteamHost.OpenSessions.Add((me, remote.m_SteamID));
            string name = SteamHost.NextStamp() + "_" + me + "_" + channel + ".pkt";
            SteamHost.WriteAtomic(Path.Combine(SteamHost.Dir("p2p", remote.ToString()), name), data.Take((int)size).ToArray());
            return true;
        }

        public static bool IsP2PPacketAvailable(out uint size, int channel = 0) {
            string packet = NextPacket(channel, out _);
            size = packet == null ? 0 : (uint)new FileInfo(packet).Length;
            return packet != null;
        }

        public static bool ReadP2PPacket(byte[] dest, uint destSize, out uint size, out CSteamID remote, int channel = 0) {
            string packet = NextPacket(channel, out remote);
            size = 0;
            if (packet == null) {
                return false;
            }
            byte[] data = File.ReadAllBytes(packet);
            File.Delete(packet);
            size = Math.Min(destSize, (uint)data.Length);
            Array.Copy(data, dest, size);
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID remote) {
            SteamHost.OpenSessions.Add((SteamHost.Me, remote.m_SteamID));
            return true;
        }

        // Closes the session and drops what the user sent that was not read.
        public static bool CloseP2PSessionWithUser(CSteamID remote) {
            ulong me = SteamHost.Me;
            SteamHost.OpenSessions.Remove((me, remote.m_SteamID));
            SteamHost.RequestedSessions.Remove((me, remote.m_SteamID));
            foreach (string packet in Packets(me).Where(p => Sender(p) == remote.m_SteamID)) {
                File.Delete(packet);
            }
            return true;
        }

        // Asks a user of this game, once per sender, to accept a session with those whose packets wait for it.
        internal static void RequestSessions(ulong user) {
            foreach (ulong sender in Packets(user).Select(Sender).Distinct().ToList()) {
                if (sender != user && !SteamHost.OpenSessions.Contains((user, sender)) && SteamHost.RequestedSessions.Add((user, sender))) {
                    SteamHost.Post(user, new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(sender) });
                }
            }
        }

        static string NextPacket(int channel, out CSteamID remote) {
            ulong me = SteamHost.Me;
            string packet = Packets(me).FirstOrDefault(p => Channel(p) == channel && (Sender(p) == me || SteamHost.OpenSessions.Contains((me, Sender(p)))));
            remote = new CSteamID(packet == null ? 0 : Sender(packet));
            return packet;
        }

        static string[] Packets(ulong user) {
            string[] packets = Directory.GetFiles(SteamHost.Dir("p2p", user.ToString()), "*.pkt");
            Array.Sort(packets, StringComparer.Ordinal);
            return packets;
        }

        static ulong Sender(string packet) { return ulong.Parse(Path.GetFileNameWithoutExtension(packet).Split('_')[2]); }

        static int Channel(string packet) { return int.Parse(Path.GetFileNameWithoutExtension(packet).Split('_')[3]); }
    }

    public static class SteamUser {
        public static CSteamID GetSteamID() {
            return SteamHost.CurrentUser;
        }
    }

    public static class SteamFriends {
        public static string GetPersonaName() {
            return SteamHost.NameOf(SteamHost.Me);
        }

        public static string GetFriendPersonaName(CSteamID user) {
            return SteamHost.NameOf(user.m_SteamID);
        }

        public static int GetFriendCount(EFriendFlags flags) {
            return SteamHost.FriendIds.Count;
        }

        public static CSteamID GetFriendByIndex(int index, EFriendFlags flags) {
            return new CSteamID(index >= 0 && index < SteamHost.FriendIds.Count ? SteamHost.FriendIds[index] : 0);
        }

        // A friend plays the game once it has run on this machine; its lobby is the first it is in.
        public static bool GetFriendGamePlayed(CSteamID friend, out FriendGameInfo_t info) {
            info = default(FriendGameInfo_t);
            if (!SteamHost.FriendIds.Contains(friend.m_SteamID) || !SteamHost.IsKnownUser(friend.m_SteamID)) {
                return false;
            }
            info.m_gameID = new CGameID(SteamHost.AppId);
            info.m_steamIDLobby = new CSteamID(SteamHost.AllLobbies().Where(l => l.Members.Contains(friend.m_SteamID)).Select(l => l.Id).FirstOrDefault());
            return true;
        }
    }
}
