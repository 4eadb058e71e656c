using System.Linq;
using Alsatix.Monocles;
using Alsatix.Networking;
using Monocles.Example;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class OnlineTests
    {
        public OnlineTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        static string Text(string label) => Object.FindObjectsOfType<UILabel>().First(l => l.name == label).text;

        // Alice hosts a game; Bob, in his game, goes online from the title, picks her game from the list and joins it.
        static Lobby JoinThroughLobbyScreen()
        {
            Lobby host = SteamPair.Host();
            SteamMatchmaking.SetLobbyData(new CSteamID(host.Id), "version", VersionInfo.GeneratedVersion);
            SteamHost.SwitchUser(SteamPair.Bob, "Bob");
            Program.Start();
            foreach (var line in new[] { "click HostMultiplayerPressed", "click OnSelection", "click JoinGame" })
            {
                Program.Do(line);
            }
            return host;
        }

        [Fact]
        public void LobbyScreenListsJoinsAHostedGameAndShowsBothPlayers()
        {
            Lobby host = JoinThroughLobbyScreen();

            Assert.Equal("Alice's Game", Text("Game title"));
            Assert.Equal(new[] { "Alice", "Bob", "" }, new[] { Text("Player 1 name"), Text("Player 2 name"), Text("Player 3 name") });
            Assert.Equal(new[] { "Alice", "Bob" }, host.Players.Select(p => p.Name));
        }

        [Fact]
        public void ClientThatLosesTheHostGetsTheErrorDialogAndReturnsToTheTitle()
        {
            Lobby host = JoinThroughLobbyScreen();
            SteamHost.SwitchUser(SteamPair.Alice);
            host.LeaveLobby();
            SteamHost.SwitchUser(SteamPair.Bob);
            Program.Frames(10);

            Assert.StartsWith("Lost Connection to host", Object.FindObjectOfType<ErrorDialog>().Details.text);
            Assert.False(NetworkManager.IsNetworkedGame);
            Program.Do("click OnClose");
            Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        }
    }
}
