using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Alsatix.Monocles;
using InControl;
using Powers;
using TinyJSON;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    public class TinyJsonTests
    {
        const string Tree = @"{ ""name"": ""ghost"", ""Root"": {
            ""@type"": ""Alsatix.Monocles.WeightedRandomizedSelectorNode"", ""Chances"": [20, 80],
            ""Children"": [
                { ""@type"": ""Alsatix.Monocles.RunForDuration"", ""Duration"": 1.5, ""ExitOnChildFinish"": true,
                  ""Child"": { ""@type"": ""Alsatix.Monocles.WhileNotHit"", ""HitEventName"": ""hit"" } },
                { ""@type"": ""Alsatix.Monocles.WhileValueEmpty"" } ] } }";

        [Fact]
        public void BehaviourTreeDecodesIntoNodeSubclassesAndDumpsBack()
        {
            var tree = JSON.Load(Tree).Make<BehaviorTree>();
            var again = JSON.Load(JSON.Dump(tree)).Make<BehaviorTree>();

            foreach (var t in new[] { tree, again })
            {
                var root = Assert.IsType<WeightedRandomizedSelectorNode>(t.Root);
                Assert.Equal(new List<int> { 20, 80 }, root.Chances);
                var run = Assert.IsType<RunForDuration>(root.Children[0]);
                Assert.Equal(1.5f, run.Duration);
                Assert.True(run.ExitOnChildFinish);
                Assert.Equal("hit", Assert.IsType<WhileNotHit>(run.Child).HitEventName);
                Assert.IsType<WhileValueEmpty>(root.Children[1]);
            }
            Assert.Equal("ghost", again.name);
        }

        // Test-local: the project's [AfterDecode]/[Exclude] users (LootTable, EnemySpawnGroup, Relic) are not in the build yet.
        class Table
        {
            public List<int> Chances;
            [TinyJSON.Exclude] public int MaxRoll = -1;
            [AfterDecode] void OnLoad() { MaxRoll += Chances.Sum(); }
        }

        [Fact]
        public void AfterDecodeRunsOnFilledObjectAndExcludedFieldIsNeitherReadNorWritten()
        {
            var table = JSON.Load(@"{ ""Chances"": [3, 4], ""MaxRoll"": 100 }").Make<Table>();

            Assert.Equal(6, table.MaxRoll);
            Assert.DoesNotContain("MaxRoll", JSON.Dump(table));
        }

        [Fact]
        public void KeyboardControlsWriteDefaultsThenReadTheFileBack()
        {
            TestEnv.UseRepoRoot();
            var file = Path.Combine(Application.persistentDataPath, "keyboard_controls.json");
            File.Delete(file);
            var defaults = new KeyboardControls();
            var json = File.ReadAllText(file);
            File.WriteAllText(file, json.Replace("Move Up", "Climb"));
            var read = new KeyboardControls();

            Assert.Contains("\"LeftStickUp\"", json);
            Assert.Equal("Climb", read.AnalogMappings[0].Handle);
            Assert.Equal(defaults.AnalogMappings.Select(m => m.Target), read.AnalogMappings.Select(m => m.Target));
            Assert.Equal(defaults.ButtonMappings.Select(m => m.Handle + m.Target), read.ButtonMappings.Select(m => m.Handle + m.Target));
        }

        [Fact]
        public void MalformedDocumentIsReported()
        {
            Assert.ThrowsAny<JsonException>(() => JSON.Load(@"{ ""Chances"": [3, 4 }"));
        }
    }
}
