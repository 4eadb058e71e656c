using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Alsatix.Monocles;
using BetterTags;
using Alsatix.Networking;
using Alsatix.Networking.Messages;
using Alsatix.Networking.Steam;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    // The Steam stand-in's current user and NetworkManager are static: these tests run alone.
    [CollectionDefinition("Steam", DisableParallelization = true)]
    public class SteamCollection
    {
    }

    // Two Steam users of the stand-in in one process: Alice hosts, Bob joins.
    internal static class SteamPair
    {
        public const ulong Alice = 1001, Bob = 1002;

        // A fresh shared folder, Alice logged in, her lobby created and initialized with its session.
        public static Lobby Host()
        {
            string folder = Path.Combine(Path.GetTempPath(), "monocles-steam-test-" + Environment.ProcessId);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            SteamHost.Folder = folder;
            SteamHost.SwitchUser(Alice, "Alice");
            Lobby created = null;
            var matchmaker = new SteamMatchmaker();
            matchmaker.OnLobbyCreated += (ok, res) => { created = res.Lobby; created.OnJoinedLobbyInitialized += l => l.CreateSession(); };
            matchmaker.CreateLobby(LobbyVisibility.Public, "test");
            Pump();
            return created;
        }

        public static bool? Join(Lobby lobby, ulong user)
        {
            SteamHost.SwitchUser(user, "Bob");
            bool? joined = null;
            lobby.OnLobbyJoined += ok => joined = ok;
            lobby.OnJoinedLobbyInitialized += l => l.CreateSession();
            lobby.JoinLobby();
            Pump();
            return joined;
        }

        // Runs Steam's callbacks and each session's update as its own user, a few frames.
        public static void Pump(params Lobby[] lobbies)
        {
            for (int i = 0; i < 4; i++)
            {
                SteamAPI.RunCallbacks();
                foreach (Lobby lobby in lobbies)
                {
                    SteamHost.SwitchUser(lobby.GetLocalPlayerId());
                    lobby.Session.UpdateSession();
                }
            }
        }
    }

    public class RpcProbe : NetworkedComponent
    {
        public readonly List<string> Calls = new List<string>();

        public void CallPing(int a, string b, Vector3 c) { Rpc("Ping", SendOptions.Others, a, b, c); }
        public void CallServerOnly(int a) { Rpc("ServerOnly", SendOptions.Server, a); }

        [UncheckedRpc]
        void Ping(int a, string b, Vector3 c) { Calls.Add($"Ping {a} {b} {c.x},{c.y},{c.z}"); }

        [ServerRpc]
        void ServerOnly(int a) { Calls.Add($"ServerOnly {a}"); }

        [OwnerRpc]
        void OwnerOnly(int a) { Calls.Add($"OwnerOnly {a}"); }
    }

    [Collection("Steam")]
    public class NetworkingTests
    {
        static byte[] Bytes(Message msg)
        {
            var stream = new MemoryStream();
            msg.Serialize(new BinaryWriter(stream));
            return stream.ToArray();
        }

        static (Lobby host, Lobby client) Connected()
        {
            Lobby host = SteamPair.Host();
            Lobby client = new Alsatix.Networking.Steam.SteamLobby(host.Id);
            SteamPair.Join(client, SteamPair.Bob);
            SteamPair.Pump(host, client);
            return (host, client);
        }

        [Fact]
        public void EachMessageReachesTheOtherSidesHandlerIntact()
        {
            var (host, client) = Connected();
            var spawn = new SpawnObject { PrefabHash = -7, ObjectId = 9, OwnerId = SteamPair.Alice, ChildCount = 2, ChildObjectIds = { [0] = 11, [1] = 12 } };
            spawn.SetPosition(new Vector3(1, 2, 3));
            spawn.SetRotation(new Quaternion(0, 0, 0.6f, 0.8f));
            var test = new TestMessage();
            test.SetTestData();
            var messages = new Message[]
            {
                new SetPlayerShortIdMessage { PlayerId = SteamPair.Bob, ShortId = 3 },
                new LoadLevel { LevelToLoad = "multiplayer_game" },
                new SendObjectState { Timestamp = 123456789, TotalBytes = 3, Data = { [0] = 5, [1] = 6, [2] = 7 } },
                new RpcBatch { TotalBytes = 2, Data = { [0] = 8, [1] = 9 } },
                spawn,
                new DestroyObject { ObjectId = 42 },
                test
            };
            var received = new List<string>();
            foreach (Message msg in messages)
            {
                client.Session.AddHandler(msg.GetType(), (channel, m) => { received.Add(System.Convert.ToBase64String(Bytes(m))); return true; });
            }

            var expected = new List<string>();
            SteamHost.SwitchUser(SteamPair.Alice);
            foreach (Message msg in messages)
            {
                expected.Add(System.Convert.ToBase64String(Bytes(msg)));
                host.Session.SendMessage("default", msg, SendOptions.Others);
            }

            SteamPair.Pump(host, client);
            Assert.Equal(expected, received);
        }
    
        // A batch of rpcs or a state message whose buffer grew past its first size is cloned whole into a new message (as each
        // unreliable send after the first is).
        [Fact]
        public void MessageWithAGrownBufferIsClonedWhole()
        {
            var batch = new RpcBatch { TotalBytes = 1500 };
            batch.SetDataSize(1500);
            batch.Data[1499] = 7;
            var state = new SendObjectState { Timestamp = 5, TotalBytes = 1500 };
            state.SetDataSize(1500);
            state.Data[1499] = 8;

            foreach (var (grown, copy) in new (Message, Message)[] { (batch, new RpcBatch()), (state, new SendObjectState()) })
            {
                copy.Clone(grown);
                Assert.Equal(Bytes(grown), Bytes(copy));
            }
        }

        static NetworkManager Manager(Lobby lobby)
        {
            var manager = new GameObject("net").AddComponent<NetworkManager>();
            manager.enabled = false;
            manager.SetActiveSession(lobby.Session);
            return manager;
        }

        static RpcProbe Probe(NetworkManager manager)
        {
            var go = new GameObject("probe");
            NetworkedObject obj = go.AddComponent<NetworkedObject>();
            RpcProbe probe = go.AddComponent<RpcProbe>();
            obj.ObjectId = 500;
            obj.RegisterWithManager(manager);
            return probe;
        }

        // The sender's frames as its user, each followed by the receiving session's update as its user.
        static void Exchange(NetworkManager sender, Lobby from, Lobby to)
        {
            for (int i = 0; i < 3; i++)
            {
                SteamHost.SwitchUser(from.GetLocalPlayerId());
                sender.gameObject.SendMessage("Update");
                SteamHost.SwitchUser(to.GetLocalPlayerId());
                to.Session.UpdateSession();
            }
        }

        // Bob's game, in the lobby before it has made its session (as it is until the lobby's data comes and the game
        // starts), sees Carol enter, and leaves.
        [Fact]
        public void LobbyWithoutSessionSeesAPlayerEnterAndIsLeft()
        {
            Lobby host = SteamPair.Host();
            var bob = new SteamLobby(host.Id);
            SteamHost.SwitchUser(SteamPair.Bob, "Bob");
            bob.JoinLobby();
            SteamAPI.RunCallbacks();
            SteamHost.SwitchUser(1003, "Carol");
            new SteamLobby(host.Id).JoinLobby();
            SteamHost.SwitchUser(SteamPair.Bob);
            SteamAPI.RunCallbacks();

            Assert.Equal(3, bob.NumPlayers);
            bob.LeaveLobby();
            Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(new CSteamID(host.Id)));
        }

        // A lobby that refuses entry (here no longer joinable) tells the joining game it failed.
        [Fact]
        public void RefusedJoinIsReportedAsFailed()
        {
            Lobby host = SteamPair.Host();
            host.SetJoinable(false);

            Assert.False(SteamPair.Join(new SteamLobby(host.Id), SteamPair.Bob));
        }

        [Fact]
        public void RpcReachesTheSameObjectsMethodOnTheOtherSide()
        {
            var (host, client) = Connected();
            NetworkManager.Instance.SetActiveSession(host.Session);
            RpcProbe sender = Probe(NetworkManager.Instance);
            RpcProbe receiver = Probe(Manager(client));

            SteamHost.SwitchUser(SteamPair.Alice);
            sender.CallPing(5, "hi", new Vector3(1, 2, 3));
            Exchange(NetworkManager.Instance, host, client);

            Assert.Equal(new[] { "Ping 5 hi 1,2,3" }, receiver.Calls);
            Assert.Empty(sender.Calls);
        }

        [Fact]
        public void ServerRpcFromAClientIsRefused()
        {
            var (host, client) = Connected();
            NetworkManager.Instance.SetActiveSession(client.Session);
            RpcProbe sender = Probe(NetworkManager.Instance);
            RpcProbe server = Probe(Manager(host));

            SteamHost.SwitchUser(SteamPair.Bob);
            sender.CallServerOnly(7);
            sender.CallPing(1, null, Vector3.zero);
            Exchange(NetworkManager.Instance, client, host);

            Assert.Equal(new[] { "Ping 1  0,0,0" }, server.Calls);
            Assert.Empty(sender.Calls);
        }

        // A received rpc runs only from the sender its kind names: a server rpc from the server (Alice), an owner rpc from the
        // object's owner (Bob); an index past the component's rpcs runs nothing.
        [Fact]
        public void ReceivedRpcRunsOnlyFromTheSenderItsKindAllows()
        {
            var (host, client) = Connected();
            NetworkManager.Instance.SetActiveSession(client.Session);
            RpcProbe probe = Probe(NetworkManager.Instance);
            probe.GetNetworkedObject().OwnerId = SteamPair.Bob;

            foreach (ulong sender in new[] { SteamPair.Alice, SteamPair.Bob })
            {
                foreach (string rpc in new[] { "ServerOnly", "OwnerOnly" })
                {
                    byte idx = 0;
                    while (probe.GetRpcName(idx) != "RpcProbe." + rpc) idx++;
                    probe.ProcessRpc(idx, new BinaryReader(new MemoryStream(BitConverter.GetBytes((int)sender))), sender);
                }
            }
            probe.ProcessRpc(byte.MaxValue, new BinaryReader(new MemoryStream(new byte[4])), SteamPair.Alice);

            Assert.Equal(new[] { "ServerOnly 1001", "OwnerOnly 1002" }, probe.Calls);
        }

        static object Invoke(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        // The host's game waits for every player's game to be ready before it builds the level: Bob, ready, leaves before
        // that, and Carol is not ready yet, so not all are.
        [Fact]
        public void PlayerWhoLeavesBeforeTheLevelIsBuiltNoLongerCountsAsReady()
        {
            TestEnv.UseRepoRoot();
            EngineHost.Reset();
            NetworkManager.Instance.SetActiveSession(SteamPair.Host().Session);
            PersistentGameInfo.ResetAll();
            var info = new GameObject("persistent info");
            info.AddComponent<NetworkedObject>().RegisterWithManager(NetworkManager.Instance);
            var game = info.AddComponent<PersistentGameInfo>();
            game.CallAddUser("Alice", SteamPair.Alice);
            game.CallAddUser("Bob", SteamPair.Bob);
            game.CallAddUser("Carol", 1003);
            var hud = new GameObject("hud");
            hud.AddTag("hud");
            hud.AddComponent<InGameHUD>().PlayerHUDs = game.Players.Select(p =>
            {
                var player = new GameObject("player hud").AddComponent<PlayerHUD>();
                player.MainRoot = new GameObject("main");
                player.PressStartRoot = new GameObject("press start");
                player.OverheatIndicators = new OverheatUI[0];
                return player;
            }).ToList();
            var go = new GameObject("game");
            go.AddComponent<NetworkedObject>().RegisterWithManager(NetworkManager.Instance);
            var manager = go.AddComponent<MPGameManager>();

            Invoke(manager, "Start");
            Invoke(manager, "PlayerIsReady", SteamPair.Bob);
            Invoke(manager, "OnPlayerLeft", new Alsatix.Networking.PlayerInfo { Id = SteamPair.Bob }, false);

            Assert.Equal(2, game.GetActivePlayerCount());
            Assert.False((bool)Invoke(manager, "AllPlayersReady"));
        }
    }
}
