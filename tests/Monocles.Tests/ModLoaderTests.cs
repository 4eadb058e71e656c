using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Alsatix.Monocles;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class ModLoaderTests
    {
        public ModLoaderTests()
        {
            TestEnv.UseRepoRoot();
            ModLoader.LoadAllMods();
        }

        [Fact]
        public void BaseModFillsCatalogsAndValidates()
        {
            Example.LocalGameData.Reset(); // the engine data a scene holds (the enemy prefabs Validate looks up)
            Example.LocalGameData.AddCatalogs(null);
            Assert.Empty(ModLoader.Validate());
            Assert.NotNull(Catalog<LootTable>.GetEntryByName("base-lvl0_default"));
            Assert.Equal(LootType.Gun, Catalog<Loot>.GetEntryByName("base-loot_gun_keygun").LootType);
            Assert.Equal(3, Catalog<Relic>.GetEntryByName("base-swift_boots").Effects.Count);
            Assert.True(Catalog<Item>.GetEntryByName("base-extra_life").ReviveOnDeath);
            Assert.NotNull(Catalog<ParticleData>.GetEntryByName("base-gun_overheat"));
            Assert.NotNull(SpriteCatalog.Instance.GetSprite("base-pistol"));
            Assert.NotNull(Catalog<SpriteAnimation>.GetEntryByName("base-placeholder-attack").Frames[1].Sprite);

            Catalog<Relic>.Clear();
            ModLoader.ReloadSpecificMods("sound_effect_collection");
            Assert.NotNull(Catalog<Auditory.SoundEffect>.GetEntryByName("base-ui-select"));
            Assert.Empty(Catalog<Relic>.GetAllEntries());
        }

        [Fact]
        public void BrokenEntryIsReported()
        {
            var broken = new LootTable { Name = "", source = "broken.json" };
            broken.AddEntry(new LootTableEntry { Type = LootTableEntryType.Item, LootName = "base-nothing", Chance = 1 });
            Catalog<LootTable>.Add(broken);

            var errors = ModLoader.Validate().FindAll(e => e.Resource == broken);
            Assert.Equal(2, errors.Count);
        }

        [Fact]
        public void LootTableRollsByWeights()
        {
            UnityEngine.Random.InitState(7);
            var table = Catalog<LootTable>.GetEntryByName("base-lvl0_default");
            var counts = new Dictionary<string, int>();
            const int draws = 20000;
            for (int i = 0; i < draws; i++)
            {
                var key = table.Roll() ?? "nodrop";
                counts[key] = counts.GetValueOrDefault(key) + 1;
            }

            var shares = new Dictionary<string, float>
            {
                ["nodrop"] = 0.40f, ["base-loot_coin"] = 0.35f, ["base-loot_health"] = 0.10f,
                ["base-loot_gun_pistol"] = 0.075f, ["base-loot_relic_swift_boots"] = 0.0375f, ["base-loot_item_extra_life"] = 0.0375f,
            };
            foreach (var share in shares)
            {
                Assert.InRange(counts[share.Key] / (float)draws, share.Value - 0.015f, share.Value + 0.015f);
            }
        }

        [Fact]
        public void UpgradedRelicIsKeptInTheSave()
        {
            var instance = typeof(PlayerRelicCollection).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            instance.SetValue(null, null);
            PlayerRelicCollection.ClearAllRelics();

            PlayerRelicCollection.Instance.AddRelic("base-swift_boots");
            PlayerRelicCollection.Instance.UpgradeRelic("base-swift_boots");
            instance.SetValue(null, null);

            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Saves/game_data.json")));
            var relic = Assert.Single(PlayerRelicCollection.Instance.GetRelics());
            Assert.Equal(100, relic.CoinsSpent);
            Assert.Equal(1, relic.GetCurrentLevel());

            PlayerRelicCollection.ClearAllRelics();
            instance.SetValue(null, null);
            Assert.Empty(PlayerRelicCollection.Instance.GetRelics());
        }
    }
}
