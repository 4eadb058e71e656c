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

        static Player[] Players() => Object.FindObjectsOfType<Player>().OrderBy(p => p.GetPlayerNumber()).ToArray();

        static void Stick(InControl.InputDevice pad, float x, float y)
        {
            pad.SetControl(InControl.InputControlType.LeftStickRight, Mathf.Max(x, 0f));
            pad.SetControl(InControl.InputControlType.LeftStickLeft, Mathf.Max(-x, 0f));
            pad.SetControl(InControl.InputControlType.LeftStickUp, Mathf.Max(y, 0f));
            pad.SetControl(InControl.InputControlType.LeftStickDown, Mathf.Max(-y, 0f));
        }

        // Both players steer their sticks towards target until it is reached or the scene changes.
        static void Walk(System.Func<Vector3> target, float seconds)
        {
            string scene = SceneManager.GetActiveScene().name;
            var pads = new[] { Program.Gamepad, Scenes.Gamepad2 };
            for (int frame = 0; frame < seconds * 60 && SceneManager.GetActiveScene().name == scene; frame++)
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

            var toDungeon = Object.FindObjectsOfType<HubTransition>().First(t => t.ZoneToLoad == "base-dungeon");
            var at = toDungeon.transform.position;
            System.Console.WriteLine("transition at " + at + " players at " + players[0].transform.position + " " + players[1].transform.position);
            Walk(() => at, 10f);
            System.Console.WriteLine("players at " + Players()[0].transform.position + " " + Players()[1].transform.position + " " + SceneManager.GetActiveScene().name + " " + PersistentGameInfo.Instance.GetCurrentZone());
            EngineHost.RunFrames(60);
            Assert.Equal("dungeon", PersistentGameInfo.Instance.GetCurrentZone());
            Assert.StartsWith("[ffb71c]OBJECTIVE:[-]\n", hud.ObjectiveLabel.text);
        }
    }
}
