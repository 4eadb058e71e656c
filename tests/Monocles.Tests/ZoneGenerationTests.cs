using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsatix.Monocles;
using BetterTags;
using Mapgen.Common;
using TinyJSON;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class ZoneGenerationTests
    {
        static bool Connected(Map map, Point from, Point to)
        {
            var seen = new HashSet<Point> { from };
            var open = new Queue<Point>(seen);
            while (open.Count > 0)
            {
                var p = open.Dequeue();
                foreach (var n in new[] { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) })
                {
                    if (map.IsTraversable(n.X, n.Y) && seen.Add(n))
                    {
                        open.Enqueue(n);
                    }
                }
            }
            return seen.Contains(to);
        }

        static string Snapshot(Zone zone)
        {
            var floors = zone.Floors.Select(f => f.StartingPosition + " " + f.EndingPosition + string.Concat(f.Layers.SelectMany(l => l.DecorationHints.Hints)));
            var enemies = TagSystem.AllGameObjectsForTag("enemy").Where(e => e.transform.parent != null).Select(e => e.layer + ":" + e.transform.position);
            return string.Join("|", floors.Concat(enemies));
        }

        static Zone Generate(string zoneName, int seed)
        {
            Object.Instantiate(Example.LocalGameData.ZonePrefab);
            var zoneInfo = CatalogManager.Instance.ZoneCatalog.ZoneInfoForName(zoneName);
            var context = new Alsatix.Monocles.Gen2.Context();
            context.SetSeed(seed);
            zoneInfo.PopulateContext(context);
            var generator = zoneInfo.GetGenerator();
            generator.Context = context;
            return generator.Generate();
        }

        [Fact]
        public void SeededDungeonGivesConnectedFloorsWithEnemiesPropsObjectivesAndTransitions()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
            ModLoader.LoadAllMods();
            var pgi = new GameObject("persistent info").AddComponent<PersistentGameInfo>();
            pgi.CallSetGameType(GameType.LocalMP);
            pgi.CallAddUser(string.Empty, 0);
            pgi.CallSetPlayerInfo(0, "monobot", 3);
            Example.LocalGameData.Reset();
            Example.LocalGameData.AddCatalogs(null);
            var zone = Generate("base-dungeon", 7);

            Assert.Equal(new[] { 9, 10, 11, 12 }, zone.Floors.Select(f => f.Layer));
            Assert.True(zone.Floors[3].IsBossMap);
            foreach (var floor in zone.Floors)
            {
                Assert.True(floor.IsTraversable(floor.StartingPosition.X, floor.StartingPosition.Y));
                Assert.True(Connected(floor, floor.StartingPosition, floor.EndingPosition));
                var level = TagSystem.GameObjectForTag(Zone.ToTag(floor.Layer));
                Assert.Same(floor, level.GetComponent<MapObject>().Map);
                Assert.NotNull(level.GetComponentInChildren<Vizier.Tilemap>().Layers);
                // The floor's walls stand on its own walls layer: they block its players alone
                Assert.Contains(level.GetComponentsInChildren<BoxCollider>(), c => c.gameObject.layer == floor.Layer + 5);
                var transitions = level.GetComponentsInChildren<ZoneTransition>();
                if (floor.Layer < 12)
                {
                    var down = transitions.Single(t => t.ToLayer == (ZoneLayer) floor.Layer + 1);
                    Assert.Equal(new Vector3(zone.Floors[floor.Layer - 8].StartingPosition.X, zone.Floors[floor.Layer - 8].StartingPosition.Y), down.Position);
                    Assert.Equal(floor.Layer != 10, down.IsLocked);
                }
                if (floor.Layer == 9 || floor.Layer == 11)
                {
                    var enemies = TagSystem.AllGameObjectsForTag("enemy").Where(e => e.layer == floor.Layer && e.transform.parent != null).ToList();
                    Assert.NotEmpty(enemies);
                    Assert.All(enemies, e => Assert.NotNull(EnemyCatalog.GetPrefabByName(e.name.Replace("(Clone)", ""))));
                    Assert.Contains(level.GetComponentsInChildren<Prop>(), p => p.name == "Crate(Clone)");
                }
            }
            Assert.Equal(3, TagSystem.GameObjectForTag("level_1").GetComponentsInChildren<ShopTable>().Count(t => t.Item != null));
            Assert.Contains(TagSystem.GameObjectForTag("level_3").GetComponentsInChildren<ZoneTransition>(), t => t.IsVictoryTrigger);

            var first = Snapshot(zone);
            Object.Destroy(TagSystem.GameObjectForTag("zone"));
            EngineHost.RunFrame();
            Assert.Equal(first, Snapshot(Generate("base-dungeon", 7)));
        }
    }
}
