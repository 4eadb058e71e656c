using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Alsatix.Monocles;
using Monocles.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Monocles.Tests
{
    // The keyboard and mouse player, the kiosk (attract mode, quit key) and the developer's test scenes, as the example starts them.
    [Collection("Mods")]
    public class KioskAndKeyboardTests
    {
        public KioskAndKeyboardTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        // The keyboard (Space, B) goes through controls, character select and the story; in the airship the player
        // walks with an arrow key, aims at the mouse and fires while its left button is down.
        [Fact]
        public void KeyboardPlayerJoinsWalksAimsAtMouseAndFires()
        {
            Program.Start();
            foreach (var line in new[] { "click StartLocalMultiplayer", "key Space", "key Space", "key Space", "key B", "key B", "key Space" })
            {
                Program.Do(line);
            }
            var player = Object.FindObjectsOfType<Player>().Single();
            Assert.Equal(KeyboardControls.KeyboardControlsName, player.Device.Name);

            float x = player.transform.position.x;
            Program.Do("key RightArrow 0.3");
            Assert.True(player.transform.position.x > x + 1f);

            var camera = Camera.main;
            Vector3 target = camera.WorldToViewportPoint(player.Gun.transform.position + new Vector3(0f, 3f, 0f));
            Program.Do(FormattableString.Invariant($"mouse {target.x * Screen.width} {target.y * Screen.height}"));
            Assert.InRange(player.Gun.GetAngle(), 80f, 100f);

            EngineHost.KeyDown(KeyCode.Mouse0);
            EngineHost.RunFrames(3);
            Assert.True(player.Gun.IsFiring);
            Assert.NotNull(Object.FindObjectOfType<Bullet>());
            EngineHost.KeyUp(KeyCode.Mouse0);
            EngineHost.RunFrames(2);
            Assert.False(player.Gun.IsFiring);
        }

        // With MONOCLES_ATTRACT_MODE=1 the title turns to the looping movie after a second; a button brings the title
        // back, and Escape quits.
        [Fact]
        public void AttractModeComesAfterItsTimeAndAButtonReturnsToTitle()
        {
            Environment.SetEnvironmentVariable("MONOCLES_ATTRACT_MODE", "1");
            try
            {
                Program.Start();
                Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
                Program.Do("click Nothing");
                Program.Do("click Nothing");
                Assert.Equal("attract_mode", SceneManager.GetActiveScene().name);
                var movie = Object.FindObjectOfType<MoviePlayer>();
                Assert.True(((MovieTexture)movie.MovieRenderer.sharedMaterial.mainTexture).loop);
                Assert.True(movie.MovieAudio.isPlaying);

                Program.Do("press Action1");
                Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
                Program.Do("key Escape");
                Assert.True(Application.quitRequested);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONOCLES_ATTRACT_MODE", null);
            }
        }

        // Run as its own process: the stress test's console cannot list its commands inside the test host.
        [Fact]
        public void GenerationStressTestGeneratesEverySeed()
        {
            string shown = TestEnv.RunExample("click Nothing\n", "generation_stress_test");

            for (int seed = 1; seed <= 5; seed++)
            {
                Assert.Contains("Recreating system with seed " + seed + "\n", shown);
                Assert.Contains("Spawning zone with seed: " + seed + "\n", shown);
            }
            Assert.DoesNotContain("Exception", shown);
        }

        [Fact]
        public void LootTesterCountsAThousandRollsOfTheChosenTable()
        {
            Program.Start("loot_tester");
            Program.Do("click OnStartLootTest");

            string results = Object.FindObjectOfType<LootTester>().ResultsLabel.text;
            Assert.Contains("Test complete? True\nIteration Count: 1000\n", results);
            var counts = Regex.Matches(results, @"^(nodrop|base-loot_\S+)\s*:\s*(\d+)", RegexOptions.Multiline);
            Assert.Contains(counts, m => m.Groups[1].Value == "base-loot_coin");
            Assert.Equal(1000, counts.Sum(m => int.Parse(m.Groups[2].Value)));
        }

        // What the mod tester shows of the mods it loads and validates (a process of its own: the catalogs of this one are filled).
        [Fact]
        public void ModTesterLoadsTheBaseMod()
        {
            string shown = TestEnv.RunExample("click Nothing\n", "mod_tester");

            Assert.Contains("Checking mod: base\n", shown);
            Assert.Contains("Loaded Level Set: base-dungeon_floor\n", shown);
            Assert.Contains("Validation results: 0 errors.\n", shown);
            Assert.Contains("== scene mod_tester\n", shown);
        }

        // The hub's pathing map: zero at the start, growing away from it, walls at -1.
        [Fact]
        public void DJMTestMapsTheHubFromItsStart()
        {
            Program.Start("djm_test");
            var test = Object.FindObjectOfType<DJMTest>();
            var map = (Mapgen.Common.Map)typeof(DJMTest).GetField("m", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(test);
            var pathing = (DijkstraMap)typeof(DJMTest).GetField("dm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(test);

            int sx = map.StartingPosition.X, sy = map.StartingPosition.Y;
            Assert.Equal(0f, pathing.GetWeight(sx, sy));
            Assert.Equal(-1f, pathing.GetWeight(0, 0));
            Assert.True(pathing.GetWeight(sx + 3, sy) > pathing.GetWeight(sx + 1, sy));
        }

        [Fact]
        public void ParticleSystemTesterPlaysEveryDefinitionInAGrid()
        {
            Program.Start("particle_system_tester");
            var effects = Object.FindObjectsOfType<DataDrivenParticleEffect>();
            Assert.Equal(Catalog<ParticleData>.GetAllEntries().Select(p => p.Name).OrderBy(n => n), effects.Select(e => e.name).OrderBy(n => n));
            Assert.All(effects, e => Assert.True(e.IsPlaying));
            Assert.Contains(effects, e => e.transform.position == new Vector3(-6f, 3f, 0f));
        }
    }
}
