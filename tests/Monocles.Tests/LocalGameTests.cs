using System.Diagnostics;
using System.Linq;
using Alsatix.Monocles;
using BetterTags;
using Monocles.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class LocalGameTests
    {
        public LocalGameTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        // The way in, as two players do it: the title, controls, character select (the second pad joins and picks
        // the next character), the story, and the airship: a generated zone with both players at its start.
        static Player[] EnterLocalGame()
        {
            Program.Start();
            foreach (var line in new[] { "click StartLocalMultiplayer", "press Action1", "press Action1", "press2 Action1", "press2 DPadRight", "press2 Action1", "press Action1", "press Action4", "press Action4", "press Action1" })
            {
                Program.Do(line);
            }
            return Players();
        }

        [Fact]
        public void PlayersMoveFireCollectCoinsAndLoseALife()
        {
            EnterLocalGame();
            EnterDungeon();
            var players = Players();
            var info = PersistentGameInfo.Instance;
            var body = players[0].transform;

            Vector3 from = body.position;
            Hold(Program.Gamepad, InControl.InputControlType.LeftStickRight, 0.3f);
            System.Console.WriteLine("MOVED " + from + " -> " + body.position);

            var enemy = TagSystem.AllGameObjectsForTag("enemy").Where(e => e.layer == body.gameObject.layer).OrderBy(e => (e.transform.position - body.position).sqrMagnitude).First();
            var enemyHP = enemy.GetComponent<Destroyable>();
            Aim(Program.Gamepad, enemy.transform.position - body.position);
            EngineHost.RunFrames(2);
            var bullet = Object.FindObjectOfType<Bullet>();
            Vector3 shotAt = bullet.transform.position;
            EngineHost.RunFrames(5);
            System.Console.WriteLine("BULLET " + shotAt + " -> " + bullet.transform.position + " enemy at " + enemy.transform.position + " hp " + enemyHP.CurrentHP);
            EngineHost.RunFrames(60);
            Aim(Program.Gamepad, Vector3.zero);
            System.Console.WriteLine("ENEMY hp " + enemyHP.CurrentHP + " dead " + enemyHP.IsDead + " " + (enemy == null));

            var coin = ScriptingUtils.SpawnLoot("base-loot_coin", body.position).GetComponent<LootPickup>();
            coin.CallSetLayerRecursively(body.gameObject.layer);
            coin.CallSetLootDestination(body.position + new Vector3(1f, 0f, 0f), true);
            EngineHost.RunFrames(2);
            Hold(Program.Gamepad, InControl.InputControlType.LeftStickRight, 0.3f);
            System.Console.WriteLine("COINS " + players[0].Inventory.Coins);

            var killer = TagSystem.AllGameObjectsForTag("enemy").Select(e => e.GetComponent<Enemy>()).First(e => e != null);
            players[0].GetComponent<Destroyable>().TakeMeleeHit(killer, 100, 0f);
            EngineHost.RunFrames(10);
            System.Console.WriteLine("DEAD " + players[0].IsDead + " tomb " + (Object.FindObjectOfType<RespawnTarget>() != null) + " lives " + info.LivesRemaining);
            var tomb = Object.FindObjectOfType<RespawnTarget>();
            Aim(Scenes.Gamepad2, tomb.transform.position - players[1].transform.position);
            EngineHost.RunFrames(90);
            Aim(Scenes.Gamepad2, Vector3.zero);
            System.Console.WriteLine("REVIVED " + players[0].IsDead + " tomb " + (tomb == null) + " lives " + info.LivesRemaining + " hp " + players[0].GetDestroyable().CurrentHP);
        }

        // The right stick pointed along dir (zero: released), which aims and fires the gun.
        static void Aim(InControl.InputDevice pad, Vector3 dir)
        {
            dir = dir.normalized;
            pad.SetControl(InControl.InputControlType.RightStickRight, Mathf.Max(dir.x, 0f));
            pad.SetControl(InControl.InputControlType.RightStickLeft, Mathf.Max(-dir.x, 0f));
            pad.SetControl(InControl.InputControlType.RightStickUp, Mathf.Max(dir.y, 0f));
            pad.SetControl(InControl.InputControlType.RightStickDown, Mathf.Max(-dir.y, 0f));
        }

        static void Hold(InControl.InputDevice pad, InControl.InputControlType control, float seconds)
        {
            pad.SetControl(control, 1f);
            EngineHost.RunFrames((int)(seconds * 60));
            pad.SetControl(control, 0f);
            EngineHost.RunFrames(2);
        }

        // Both players walk onto the airship's way to the dungeon, which loads its first floor.
        static void EnterDungeon()
        {
            var at = Object.FindObjectsOfType<HubTransition>().First(t => t.ZoneToLoad == "base-dungeon").transform.position;
            Walk(() => at, () => PersistentGameInfo.Instance.GetCurrentZone() != "airship");
            EngineHost.RunFrames(60);
        }

        // The way in typed as a player types it, then the walk of both players onto the airship's way to the dungeon.
        const string WayIn = "click StartLocalMultiplayer\npress Action1\npress Action1\npress2 Action1\npress2 DPadRight\npress2 Action1\npress Action1\n"
            + "press Action4\npress Action4\npress Action1\nhold LeftStickRight 1.8\nhold LeftStickUp 1.6\nhold2 LeftStickRight 1.6\nhold2 LeftStickUp 1.6\n";

        // The example run in a process of its own (the test host holds assemblies whose types the console cannot list).
        static string Play(string lines)
        {
            var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["MONOCLES_DATA_PATH"] = Application.persistentDataPath;
            using var game = Process.Start(start);
            game.StandardInput.Write(lines);
            game.StandardInput.Close();
            string shown = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            return shown.Substring(shown.IndexOf("Creating system for zone: base-dungeon"));
        }

        [Fact]
        public void ConsoleCommandsActOnRunningGame()
        {
            string shown = Play(WayIn + "addcoins 50\naddlives 2\naddlives two\nsetloop 1\nwarp 2\nwarp 9\nkillall\nspawn_all_guns\nspawn_all_items\n"
                + "unlock_all_relics\nreset_relics\nkillplayer 0\ntoggle_hud\nnet_info\ndebug_pathing yes\ndebug_draw true\nquit\n");

            Assert.Contains("Objective: [ffb71c]OBJECTIVE:[-]\n", shown);
            Assert.Contains("P1 coins: 50\nconsole: > addcoins 50\nconsole: Adding 50 coins to character monobot(Clone)\n", shown);
            Assert.Contains("Lives: 8\nconsole: > addlives 2\n", shown);
            Assert.Contains("console: > addlives two\nconsole: Error excuting console command\n", shown);
            Assert.Contains("console: > setloop 1\nconsole: Setting loop to 1, good luck.\n", shown);
            Assert.Contains("console: > warp 2\nconsole: Warping to depth 2\nconsole: > warp 9\nconsole: Error excuting console command\n", shown);
            Assert.Contains("PickupName: KEYGUN\nconsole: > spawn_all_guns\n", shown);
            Assert.Contains("PickupName: EXTRA LIFE\nconsole: > spawn_all_items\n", shown);
            Assert.Contains("console: unlocking all relics...\nconsole: > reset_relics\nconsole: Resetting relic collection...\n", shown);
            Assert.Contains("P1 respawn: DECEASED\nconsole: > killplayer 0\nconsole: You killed character monobot(Clone), you monster.\n", shown);
            Assert.Contains("console: > debug_pathing yes\nconsole: Error: must pass true or false as a value\nconsole: Error excuting console command\nconsole: > debug_draw true\n", shown);
            Assert.DoesNotContain("Exception", shown);
        }

        static Player[] Players() => Object.FindObjectsOfType<Player>().OrderBy(p => p.GetPlayerNumber()).ToArray();

        static void Stick(InControl.InputDevice pad, float x, float y)
        {
            pad.SetControl(InControl.InputControlType.LeftStickRight, Mathf.Max(x, 0f));
            pad.SetControl(InControl.InputControlType.LeftStickLeft, Mathf.Max(-x, 0f));
            pad.SetControl(InControl.InputControlType.LeftStickUp, Mathf.Max(y, 0f));
            pad.SetControl(InControl.InputControlType.LeftStickDown, Mathf.Max(-y, 0f));
        }

        // Both players steer their sticks towards target until a condition holds (at most 10 s).
        static void Walk(System.Func<Vector3> target, System.Func<bool> until)
        {
            var pads = new[] { Program.Gamepad, Scenes.Gamepad2 };
            for (int frame = 0; frame < 600 && !until(); frame++)
            {
                foreach (var player in Players())
                {
                    Vector3 to = target() - player.transform.position;
                    var dir = to.magnitude < 0.2f ? Vector3.zero : to.normalized;
                    Stick(pads[player.GetPlayerNumber()], dir.x, dir.y);
                }
                EngineHost.RunFrame();
            }
            foreach (var pad in pads)
            {
                Stick(pad, 0f, 0f);
            }
            EngineHost.RunFrames(30);
        }

        [Fact]
        public void TitleLeadsThroughCharacterSelectIntoZoneWithBothPlayersAndHUD()
        {
            var players = EnterLocalGame();

            Assert.Equal("local_multiplayer", SceneManager.GetActiveScene().name);
            var zone = TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>().Zone;
            var start = zone.Floors[0].StartingPosition;
            Assert.Equal(2, players.Length);
            Assert.Equal(new[] { "monobot", "monoclops" }, PersistentGameInfo.Instance.Players.Select(p => p.PrefabToUse));
            Assert.All(players, p => Assert.True(Vector3.Distance(p.transform.position, new Vector3(start.X, start.Y, 0)) < 1.5f));
            Assert.All(players, p => Assert.Equal((int)ZoneLayer.Level_0, p.gameObject.layer));
            var hud = TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
            Assert.Equal("6", hud.LivesRemainingLabel.text);
            Assert.Same(players[1], hud.PlayerHUDs[1].Player);

            EnterDungeon();
            hud = TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
            Assert.StartsWith("[ffb71c]OBJECTIVE:[-]\n", hud.ObjectiveLabel.text);
            Assert.Equal(2, Players().Count(p => p.gameObject.layer == (int)ZoneLayer.Level_0));
        }
    }
}
