using System.Collections.Generic;
using Alsatix.Monocles;
using Alsatix.Monocles.Gen2;
using Alsatix.Networking;
using BetterTags;
using UnityEngine;
using Vizier;

namespace Monocles.Tests
{
    // The engine data a zone scene holds (as MapTest's scene would load it): the catalogs, the zone infos
    // with their objective prefabs and autotiler, the zone prefab with its five level roots, and the
    // prefabs the generation steps spawn by name.
    public static class ZoneFixture
    {
        public static GameObject ZonePrefab;

        public static void Load()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
            ModLoader.LoadAllMods();

            var pgi = new GameObject("persistent info").AddComponent<PersistentGameInfo>();
            pgi.CallSetGameType(GameType.LocalMP);
            pgi.CallAddUser(string.Empty, 0);
            pgi.CallSetPlayerInfo(0, "monobot", 3);

            var enemy = Prefab("placeholder");
            Tag(enemy, "enemy");
            enemy.AddComponent<Rigidbody>();
            enemy.AddComponent<Destroyable>().HP = 10;
            var enemyBehavior = enemy.AddComponent<BehaviorTreeEnemy>();
            enemyBehavior.BehaviorTreeName = "base-placeholder";
            enemyBehavior.ExplosionPrefab = Prefab("explosion");
            var catalogs = new GameObject("catalogs").AddComponent<CatalogManager>();
            catalogs.EnemyList = ScriptableObject.CreateInstance<EnemyList>();
            catalogs.EnemyList.Prefabs = new List<GameObject> { enemy };
            catalogs.ZoneCatalog = ScriptableObject.CreateInstance<ZoneCatalog>();
            var killAll = Prefab("kill all objective").AddComponent<KillAllEnemiesObjective>();
            killAll.MaxRequiredEnemies = 10;
            killAll.RequiredPercentage = 0.5f;
            var boss = Prefab("boss objective").AddComponent<KillSpecificMonsterObjective>();
            boss.ToSpawn = enemy;
            var objectives = new List<GameObject> { killAll.gameObject, Prefab("exit objective").AddComponent<SimpleExitObjective>().gameObject };
            var autotilers = new List<Autotiler> { CreateAutotiler() };
            catalogs.ZoneCatalog.Entries = new List<ZoneCatalogEntry>();
            foreach (var name in ModLoader.GetZoneList())
            {
                var info = new ZoneInfo { Identifier = name, ZoneMod = name, Autotilers = autotilers, AvailableObjectives = objectives, BossObjective = boss.gameObject };
                catalogs.ZoneCatalog.Entries.Add(new ZoneCatalogEntry { Name = name, Info = info });
            }

            ZonePrefab = Prefab("zone");
            Tag(ZonePrefab, "zone");
            var zone = ZonePrefab.AddComponent<ZoneObject>();
            zone.MapObjects = new List<MapObject>();
            for (var i = 0; i < 5; i++)
            {
                var level = Child(ZonePrefab, "level_" + i);
                var mapObject = level.AddComponent<MapObject>();
                mapObject.PropRoot = Child(level, "level_" + i + "_props");
                mapObject.EnemyRoot = Child(level, "level_" + i + "_enemies");
                mapObject.EffectRoot = Child(level, "level_" + i + "_effects");
                foreach (var t in level.GetComponentsInChildren<Transform>())
                {
                    t.gameObject.layer = 9 + i;
                }
                zone.MapObjects.Add(mapObject);
            }

            Prefab("Column Prefab");
            Prefab("Map Floor Prefab");
            var hubTransition = Prefab("Hub Transition Prefab").AddComponent<HubTransition>();
            hubTransition.BaseSprite = hubTransition.LockedSprite = hubTransition.NotifierSprite = hubTransition.gameObject.AddComponent<SpriteRenderer>();
            hubTransition.UnknownSprites = new Sprite[1];
            var loot = Prefab("Loot Prefab");
            loot.AddComponent<SphereCollider>();
            var pickup = loot.AddComponent<LootPickup>();
            pickup.Sprite = loot.AddComponent<SpriteRenderer>();
            pickup.HighlightObject = Child(loot, "highlight");
            pickup.HighlightSprite = pickup.HighlightObject.AddComponent<SpriteRenderer>();
            pickup.TierColors = new List<Color> { Color.white, Color.white, Color.green, Color.blue };
            pickup.TierParticles = new List<string> { null, "base-gun_overheat", "base-gun_overheat", "base-gun_overheat" };
            loot.AddComponent<ShopItem>().LootItem = pickup;
        }

        public static Zone Generate(string zoneName, int seed)
        {
            Object.Instantiate(ZonePrefab);
            var zoneInfo = CatalogManager.Instance.ZoneCatalog.ZoneInfoForName(zoneName);
            var context = new Context();
            context.SetSeed(seed);
            zoneInfo.PopulateContext(context);
            var generator = zoneInfo.GetGenerator();
            generator.Context = context;
            return generator.Generate();
        }

        static Autotiler CreateAutotiler()
        {
            var props = ScriptableObject.CreateInstance<PropGenerator>();
            var crate = Prefab("Crate");
            crate.AddComponent<Prop>();
            props.Entries = new List<PropGenerator.PropGeneratorEntry> { new PropGenerator.PropGeneratorEntry { Chance = 1, PropPrefab = crate } };
            var tiler = ScriptableObject.CreateInstance<Autotiler>();
            tiler.Info = new AutotilerInfo
            {
                InteriorDesigner = new InteriorDesigner
                {
                    Rugs = new List<RugInfo> { new RugInfo { inset = 2, Base = 7, ToExclude = new List<int> { 1 } } }, RugChance = 0.5f,
                    Props = new PropCollection { SmallProps = props, LargeProps = props }
                },
                ZoneTransitionPrefab = Transition("transition", false), VictoryTransitionPrefab = Transition("victory", true),
                EntrancePrefab = Transition("entrance", false), ShopTablePrefab = Prefab("shop table")
            };
            var table = tiler.Info.ShopTablePrefab.AddComponent<ShopTable>();
            table.ItemAttachPoint = Child(table.gameObject, "attach point");
            return tiler;
        }

        static GameObject Transition(string name, bool victory)
        {
            var go = Prefab(name);
            go.AddComponent<BoxCollider>();
            var transition = go.AddComponent<ZoneTransition>();
            transition.IsVictoryTrigger = victory;
            transition.UpSprite = go.AddComponent<SpriteRenderer>();
            transition.DownSprite = transition.LockSprite = transition.NotifierSprite = transition.UpSprite;
            return go;
        }

        static GameObject Prefab(string name)
        {
            var go = EngineHost.CreatePrefab(name);
            NetworkManager.RegisterPrefab(go, false);
            return go;
        }

        static GameObject Child(GameObject parent, string tag)
        {
            var go = new GameObject(tag);
            go.transform.SetParent(parent.transform, false);
            Tag(go, tag);
            return go;
        }

        // A tag set on a prefab, as the editor stores it: registered when an instance wakes.
        static void Tag(GameObject go, string tag)
        {
            go.AddComponent<Tag>().m_tagList.Add(tag);
        }
    }
}
