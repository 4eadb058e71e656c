using Alsatix.Monocles;
using TinyJSON;
using Xunit;

namespace Monocles.Tests
{
    public class TinyJsonTests
    {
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
