using System;
using System.IO;
using System.Linq;
using Alsatix.Networking;
using Alsatix.Networking.Steam;
using Steamworks;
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

    [Collection("Steam")]
    public class SteamTests
    {
        [Fact]
        public void LobbyCreatedByOneUserIsFoundAndJoinedByAnother()
        {
            Lobby owner = SteamPair.Host();
            SteamHost.SwitchUser(SteamPair.Bob, "Bob");
            FindLobbiesResults found = null;
            var matchmaker = new SteamMatchmaker();
            matchmaker.OnFindLobbiesFinished += (ok, res) => found = res;
            matchmaker.AddLobbyFilter("version", "test");
            matchmaker.FindLobbies();
            SteamPair.Pump();

            Lobby lobby = Assert.Single(found.Lobbies);
            Assert.Equal("Alice", lobby.Title);
            Assert.True(SteamPair.Join(lobby, SteamPair.Bob));
            Assert.Equal(new[] { "Alice", "Bob" }, owner.Players.Select(p => p.Name));
            Assert.Equal(2, owner.NumPlayers);
            Assert.Equal(SteamPair.Alice, lobby.GetOwnerId());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void JoiningAFullOrClosedLobbyFails(bool full)
        {
            Lobby owner = SteamPair.Host();
            if (full)
            {
                for (ulong user = 2000; user < 2003; user++)
                {
                    Assert.True(SteamPair.Join(new SteamLobby(owner.Id), user));
                }
            }
            else
            {
                Assert.True(owner.SetJoinable(false));
            }

            Assert.False(SteamPair.Join(new SteamLobby(owner.Id), SteamPair.Bob));
            Assert.Null(owner.GetPlayerForId(SteamPair.Bob));
        }
    }
}
