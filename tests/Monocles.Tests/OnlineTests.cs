using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Alsatix.Monocles;
using Alsatix.Networking;
using Monocles.Example;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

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

        // Two games as the README plays them, each an example process of its own (the engine stand-in holds one game) and its
        // own Steam user of a shared folder: Alice hosts, Bob joins, both pick, and both walk onto the airship's way down (its left
        // port), Bob first, up past Alice who stands on his left. The host's way down starts only when both players stand on it in
        // the host's game, so Bob's move shows there. Then both die in the dungeon.
        [Fact]
        public void OnlineGameGoesFromTheLobbyIntoTheSameDungeonInBothGames()
        {
            string steam = Path.Combine(Path.GetTempPath(), "monocles-steam-online-" + Environment.ProcessId);
            if (Directory.Exists(steam))
            {
                Directory.Delete(steam, true);
            }
            using var alice = new OnlineGame(SteamPair.Alice, "Alice", steam);
            using var bob = new OnlineGame(SteamPair.Bob, "Bob", steam);
            alice.Do("click HostMultiplayerPressed", "click CreateGame");
            bob.Do("click HostMultiplayerPressed", "click OnSelection", "click JoinGame");
            Until(() => alice.Shown.Contains("Player 2 name: Bob"), alice, bob);
            Until(() => false, alice, bob, 2);
            alice.Do("click OnStartGame");
            Until(() => bob.Shown.Contains("== scene controls\n"), alice, bob);
            alice.Do("press Action1");
            Until(() => bob.Shown.Contains("== scene character_select\n"), alice, bob);
            Until(() => false, alice, bob, 2);
            alice.Do("press Action1");
            bob.Do("press Action1");
            Until(() => alice.Shown.Contains("== scene story_intro\n"), alice, bob);
            alice.Do("click CallSkip");
            Until(() => alice.Shown.Contains("P2 name: Bob\n") && bob.Shown.Contains("P2 name: Bob\n"), alice, bob);
            bob.Do("hold LeftStickUp 1.6", "hold LeftStickLeft 1.8");
            Until(() => false, alice, bob, 2);
            alice.Do("hold LeftStickLeft 1.6", "hold LeftStickUp 1.6");
            Until(() => alice.Shown.Contains("music: dungeon_music\n") && bob.Shown.Contains("music: dungeon_music\n"), alice, bob);

            foreach (var game in new[] { alice, bob })
            {
                string dungeon = game.Shown.Substring(game.Shown.LastIndexOf("== scene multiplayer_game"));
                Assert.Contains("P1 name: Alice\n", dungeon);
                Assert.Contains("P2 name: Bob\n", dungeon);
                Assert.Matches(@"\nObjective: \[\w+\]OBJECTIVE", dungeon);
                Assert.DoesNotContain("ERR: ", game.Shown);
            }
            Assert.NotEmpty(OnlineGame.Generated(alice.Shown));
            Assert.Equal(OnlineGame.Generated(alice.Shown), OnlineGame.Generated(bob.Shown));

            // Both players dead: both games show the game over (its screen is a networked scene object).
            alice.Do("killplayer 0", "killplayer 1");
            Until(() => alice.Shown.Contains("GameOverTitle: GAME OVER\n") && bob.Shown.Contains("GameOverTitle: GAME OVER\n"), alice, bob);
            Assert.DoesNotContain("ERR: ", alice.Shown + bob.Shown);
        }

        // Each game runs a line's frames in turn until the condition holds (at most 40 rounds), or the given rounds.
        static void Until(Func<bool> done, OnlineGame host, OnlineGame client, int rounds = 40)
        {
            for (int i = 0; i < rounds && !done(); i++)
            {
                host.Do();
                client.Do();
            }
            Assert.True(rounds < 40 || done(), "host:\n" + host.Shown + "\nclient:\n" + client.Shown);
        }
    }

    // One game of the example in a process of its own, as one Steam user of the folder the games share.
    sealed class OnlineGame : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _shown = new StringBuilder();
        int _lines;

        public OnlineGame(ulong id, string name, string steamFolder)
        {
            var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["MONOCLES_DATA_PATH"] = Application.persistentDataPath;
            start.Environment["MONOCLES_STEAM_ID"] = id.ToString();
            start.Environment["MONOCLES_STEAM_NAME"] = name;
            start.Environment["MONOCLES_STEAM_DIR"] = steamFolder;
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => { lock (_shown) _shown.Append(e.Data).Append('\n'); };
            _process.BeginOutputReadLine();
            _process.ErrorDataReceived += (sender, e) => { lock (_shown) _shown.Append("ERR: ").Append(e.Data).Append('\n'); };
            _process.BeginErrorReadLine();
        }

        public string Shown { get { lock (_shown) return _shown.ToString(); } }

        // The lines of the zones the game generated: their seeds and the sections they were built from.
        public static string[] Generated(string shown) => shown.Split('\n').Where(l => l.StartsWith("Spawning zone with seed") || l.StartsWith("Returning ")).ToArray();

        // Types the lines, then waits until the game has run their frames: a click on no button, typed after them, answers then.
        public void Do(params string[] lines)
        {
            string mark = "Line" + ++_lines;
            _process.StandardInput.Write(string.Join("\n", lines.Append("click " + mark)) + "\n");
            _process.StandardInput.Flush();
            var waited = Stopwatch.StartNew();
            while (!Shown.Contains("no button: " + mark + "\n") && waited.Elapsed.TotalSeconds < 120)
            {
                System.Threading.Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            _process.StandardInput.Close();
            if (!_process.WaitForExit(60000))
            {
                _process.Kill();
            }
            _process.Dispose();
        }
    }
}