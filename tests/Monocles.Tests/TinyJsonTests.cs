using System.Collections.Generic;
using System.Text.Json;
using Alsatix.Monocles;
using Powers;
using TinyJSON;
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

        [Fact]
        public void AfterDecodeRunsOnFilledLootTableAndExcludedFieldIsNeitherReadNorWritten()
        {
            var table = JSON.Load(@"{ ""Name"": ""t"", ""MaxRollValue"": 100, ""Entries"": [
                { ""Chance"": 3, ""LootName"": ""a"", ""Type"": ""Item"" }, { ""Chance"": 4, ""Type"": ""NoDrop"" } ] }").Make<LootTable>();

            Assert.Equal(LootTableEntryType.NoDrop, table.Entries[1].Type);
            Assert.Equal(7, table.MaxRollValue);
            Assert.DoesNotContain("MaxRollValue", JSON.Dump(table));
        }
    }
}
