// Stand-in for Steam: the Steam client's own side, which Steamworks has no API for (host-side).
// Each game process is one Steam user; lobbies, lobby callbacks and P2P packets are shared with the
// other games on this machine through a folder: one file per lobby, a callback inbox and a packet
// inbox per user, written by atomic renames, read-modify-writes under a lock file.
// Settings: MONOCLES_STEAM_ID and MONOCLES_STEAM_NAME (the user, default 76561197960287930 "Player"),
// MONOCLES_STEAM_DIR (the shared folder, default <temp>/monocles-steam), MONOCLES_STEAM_FRIENDS
// (friends' ids, comma-separated; none by default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace Steamworks {
    public static class SteamHost {
        public const uint AppId = 328510;
        public const ulong DefaultUserId = 76561197960287930;

        /// <summary>Host-side: the friends of the current user.</summary>
        public static List<ulong> FriendIds = (Environment.GetEnvironmentVariable("MONOCLES_STEAM_FRIENDS") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(ulong.Parse).ToList();

        static string _folder;
        static ulong _current;
        static long _lastStamp;
        static readonly Dictionary<ulong, string> _localUsers = new Dictionary<ulong, string>();
        static readonly JsonSerializerOptions _json = new JsonSerializerOptions { IncludeFields = true };

        internal static readonly HashSet<(ulong me, ulong other)> OpenSessions = new HashSet<(ulong, ulong)>();
        internal static readonly HashSet<(ulong me, ulong other)> RequestedSessions = new HashSet<(ulong, ulong)>();
        internal static readonly HashSet<(ulong me, ulong other)> FailedSessions = new HashSet<(ulong, ulong)>();

        /// <summary>Host-side: the folder shared by the games on this machine. Setting it starts afresh (no user logged in).</summary>
        public static string Folder {
            get { return _folder ??= Environment.GetEnvironmentVariable("MONOCLES_STEAM_DIR") ?? Path.Combine(Path.GetTempPath(), "monocles-steam"); }
            set {
                _folder = value;
                _current = 0;
                _localUsers.Clear();
                OpenSessions.Clear();
                RequestedSessions.Clear();
                FailedSessions.Clear();
                SteamAPI.ClearQueue();
            }
        }

        /// <summary>Host-side: makes the given user the one this game runs as, logging it in on first use
        /// (which takes it out of the lobbies a previous run left it in).</summary>
        public static void SwitchUser(ulong id, string name = null) {
            if (!_localUsers.ContainsKey(id)) {
                _localUsers[id] = name ?? id.ToString();
                WriteAtomic(Path.Combine(Dir("users"), id + ".name"), System.Text.Encoding.UTF8.GetBytes(_localUsers[id]));
                foreach (string dir in new[] { Dir("inbox", id.ToString()), Dir("p2p", id.ToString()) }) {
                    foreach (string file in Directory.GetFiles(dir)) {
                        File.Delete(file);
                    }
                }
                _current = id;
                foreach (ulong lobby in Locked(() => AllLobbies().Where(l => l.Members.Contains(id)).Select(l => l.Id).ToList())) {
                    SteamMatchmaking.LeaveLobby(new CSteamID(lobby));
                }
            }
            _current = id;
        }

        public static CSteamID CurrentUser { get { return new CSteamID(Me); } }

        internal static ulong Me {
            get {
                if (_current == 0) {
                    string id = Environment.GetEnvironmentVariable("MONOCLES_STEAM_ID");
                    SwitchUser(string.IsNullOrEmpty(id) ? DefaultUserId : ulong.Parse(id), Environment.GetEnvironmentVariable("MONOCLES_STEAM_NAME") ?? "Player");
                }
                return _current;
            }
            set { _current = value; }
        }

        internal static IEnumerable<ulong> LocalUsers { get { return _localUsers.Keys.ToList(); } }

        internal static string NameOf(ulong id) {
            string path = Path.Combine(Dir("users"), id + ".name");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        internal static bool IsKnownUser(ulong id) { return File.Exists(Path.Combine(Dir("users"), id + ".name")); }

        internal static string Dir(params string[] parts) {
            string dir = Path.Combine(new[] { Folder }.Concat(parts).ToArray());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A name that sorts in the order things happened: time, then process.
        internal static string NextStamp() {
            _lastStamp = Math.Max(_lastStamp + 1, DateTime.UtcNow.Ticks);
            return _lastStamp.ToString("D20") + "_" + Environment.ProcessId;
        }

        internal static void WriteAtomic(string path, byte[] data) {
            string temp = path + "." + Environment.ProcessId + ".tmp";
            File.WriteAllBytes(temp, data);
            File.Move(temp, path, true);
        }

        internal static T Locked<T>(Func<T> body) {
            string path = Path.Combine(Dir(), ".lock");
            FileStream lockFile = null;
            while (lockFile == null) {
                try {
                    lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                } catch (IOException) {
                    Thread.Sleep(5);
                }
            }
            using (lockFile) {
                return body();
            }
        }

        internal static ulong NextLobbyId() {
            string path = Path.Combine(Dir(), "next_lobby");
            ulong next = File.Exists(path) ? ulong.Parse(File.ReadAllText(path)) : 109775240917000001;
            WriteAtomic(path, System.Text.Encoding.UTF8.GetBytes((next + 1).ToString()));
            return next;
        }

        internal static LobbyRecord LoadLobby(ulong id) {
            string path = Path.Combine(Dir("lobbies"), id + ".json");
            return File.Exists(path) ? JsonSerializer.Deserialize<LobbyRecord>(File.ReadAllBytes(path), _json) : null;
        }

        internal static void SaveLobby(LobbyRecord lobby) {
            string path = Path.Combine(Dir("lobbies"), lobby.Id + ".json");
            if (lobby.Members.Count == 0) {
                File.Delete(path);
            } else {
                WriteAtomic(path, JsonSerializer.SerializeToUtf8Bytes(lobby, _json));
            }
        }

        internal static List<LobbyRecord> AllLobbies() {
            return Directory.GetFiles(Dir("lobbies"), "*.json").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => ulong.Parse(Path.GetFileNameWithoutExtension(f))).Select(LoadLobby).Where(l => l != null).ToList();
        }

        // Queues a callback for a user: in memory if it runs in this game, else in its inbox.
        internal static void Post<T>(ulong user, T data) {
            if (_localUsers.ContainsKey(user)) {
                SteamAPI.Enqueue(user, () => Callback<T>.Dispatch(user, data));
            } else if (IsKnownUser(user)) {
                string path = Path.Combine(Dir("inbox", user.ToString()), NextStamp() + "." + typeof(T).Name);
                WriteAtomic(path, JsonSerializer.SerializeToUtf8Bytes(data, _json));
            }
        }

        internal static void PostToMembers<T>(LobbyRecord lobby, T data, ulong except = 0) {
            foreach (ulong member in lobby.Members.Where(m => m != except)) {
                Post(member, data);
            }
        }

        // Moves the callbacks other games left for a user of this game into the queue.
        internal static void ReceiveInbox(ulong user) {
            foreach (string file in Directory.GetFiles(Dir("inbox", user.ToString())).Where(f => !f.EndsWith(".tmp")).OrderBy(f => f, StringComparer.Ordinal)) {
                Type type = typeof(SteamHost).Assembly.GetType("Steamworks" + Path.GetExtension(file));
                object data = JsonSerializer.Deserialize(File.ReadAllBytes(file), type, _json);
                File.Delete(file);
                typeof(SteamHost).GetMethod(nameof(Post), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .MakeGenericMethod(type).Invoke(null, new[] { user, data });
            }
        }
    }

    internal class LobbyRecord {
        public ulong Id;
        public ulong Owner;
        public List<ulong> Members = new List<ulong>();
        public int MemberLimit;
        public ELobbyType Type;
        public bool Joinable = true;
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public List<ChatEntry> Chat = new List<ChatEntry>();
    }

    internal class ChatEntry {
        public ulong User;
        public byte[] Text;
    }
}
