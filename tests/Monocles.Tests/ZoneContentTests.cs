using System.Linq;
using Alsatix.Monocles;
using BetterTags;
using Monocles.Example;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class ZoneContentTests
    {
        public ZoneContentTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        const int Floor = (int)ZoneLayer.Level_0;

        // The dungeon's first floor with only the given objective, its own enemies and traps gone (the test places its own).
        static Player[] EnterFloor(string objective)
        {
            LocalGameTests.EnterLocalGame();
            var objectives = LocalGameData.ZoneCatalog.Entries[0].Info.AvailableObjectives;
            objectives.RemoveAll(o => o.name != objective);
            LocalGameTests.EnterDungeon();
            foreach (var trap in Object.FindObjectsOfType<Trap>())
                Object.Destroy(trap.gameObject);
            return LocalGameTests.Players();
        }

        // A direction along which the floor is free from the given distance to the given length (none: zero).
        static Vector3 FreeWay(Vector3 from, int length, int start = 1)
        {
            var map = Object.FindObjectOfType<ZoneObject>().GetMapForLayer(Floor);
            return new[] { new Vector3(0f, 1f), new Vector3(0f, -1f), new Vector3(-1f, 0f), new Vector3(1f, 0f) }.FirstOrDefault(d =>
                Enumerable.Range(start, length - start + 1).All(i => map.GetTopmostTile((int)(from + d * i).x, (int)(from + d * i).y) == Mapgen.Common.TileType.Floor));
        }

        // Where the brute's fixed-angle bullets fly (45 degrees up-right from half a tile above it) if the floor is free
        // there for 3 tiles (none: zero).
        static Vector3 BulletsWay(Vector3 from)
        {
            var map = Object.FindObjectOfType<ZoneObject>().GetMapForLayer(Floor);
            return Enumerable.Range(0, 8).All(i => map.GetTopmostTile((int)(from.x + i * 0.5f), (int)(from.y + 0.5f + i * 0.5f)) == Mapgen.Common.TileType.Floor)
                ? new Vector3(2.5f, 3f) : Vector3.zero;
        }

        // The players go after the enemy as players would, to stand 3 tiles from it (in its bullets' way where that is
        // free) when it is more than 5 away.
        static void Follow(Player[] players, GameObject enemy, bool always = false)
        {
            var at = enemy.transform.position;
            if ((at - players[0].transform.position).magnitude <= 5f && !always)
                return;
            var way = BulletsWay(at);
            if (way == Vector3.zero)
                way = FreeWay(at, 3) * 3f;
            if (way != Vector3.zero)
                foreach (var player in players)
                    player.transform.position = at + way;
        }

        static void KillEnemies(System.Func<Enemy, bool> which)
        {
            foreach (var enemy in Object.FindObjectsOfType<Enemy>().Where(e => e.gameObject.layer == Floor && which(e)).ToList())
                enemy.GetComponent<Destroyable>().CallDie();
            EngineHost.RunFrames(2);
        }

        // What a prop leaves when it dies, counted.
        public class Remains : MonoBehaviour
        {
        }

        // Crates in a game on one machine: on a floor one sorts its occlusion sprite with its own by its height on the floor's map;
        // broken, on a floor or off any (no map to clear its place on), each is gone and leaves one explosion.
        [Fact]
        public void PropsSortTheirOcclusionAndLeaveOneExplosionOnOrOffAFloor()
        {
            var zone = new GameObject("zone");
            zone.AddTag("zone");
            zone.AddComponent<ZoneObject>().Zone = new Zone { Floors = { new Mapgen.Common.Map(8, 8, Mapgen.Common.MapType.Sectioned) { Layer = Floor } } };
            var prefab = EngineHost.CreatePrefab("Crate");
            prefab.AddComponent<BoxCollider>();
            prefab.AddComponent<Destroyable>().HP = 1;
            LocalGameData.Renderer(LocalGameData.Child(prefab, "sprite"));
            var crate = prefab.AddComponent<Prop>();
            crate.UseOcclusionRenderers = crate.SpecialLootHandling = true;
            crate.DeathExplosion = EngineHost.CreatePrefab("explosion");
            crate.DeathExplosion.AddComponent<Remains>();
            var onFloor = Object.Instantiate(prefab, new Vector3(2f, 2f), Quaternion.identity);
            onFloor.layer = Floor;
            var offFloor = Object.Instantiate(prefab, new Vector3(2f, 2f), Quaternion.identity);
            EngineHost.RunFrames(10);
            Assert.All(onFloor.GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(601, r.sortingOrder));

            onFloor.GetComponent<Destroyable>().CallDie();
            offFloor.GetComponent<Destroyable>().CallDie();
            EngineHost.RunFrame();
            Assert.True(onFloor == null && offFloor == null);
            Assert.Equal(2, Object.FindObjectsOfType<Remains>().Length);
        }

        // A trap springing under a player hurts him once: as it springs (he stands there already) and not again as its spikes'
        // trigger comes up around him.
        [Fact]
        public void TrapHurtsAPlayerStandingOnItOncePerSpring()
        {
            var player = new GameObject("player");
            player.AddTag("player");
            player.AddComponent<BoxCollider>();
            player.AddComponent<Rigidbody>();
            var hp = player.AddComponent<Destroyable>();
            hp.HP = 10;
            var prefab = EngineHost.CreatePrefab("trap");
            var spikes = prefab.AddComponent<SphereCollider>();
            spikes.isTrigger = true;
            spikes.enabled = false;
            var trap = prefab.AddComponent<Trap>();
            trap.Damage = 1;
            trap.BetweenTriggerTime = 100f;
            trap.ActiveAnimation = "active";
            trap.Animator = prefab.AddComponent<SpriteAnimator>();
            trap.Animator.Renderer = LocalGameData.Renderer(prefab);
            trap.Animator.EventHandler = prefab;
            trap.Animator.AnimationList = new System.Collections.Generic.List<SpriteAnimation> { LocalGameData.Animation("active", SpriteAnimationType.OneShot, (0.2f, null), (0.4f, "ActivateTrigger")) };
            trap = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<Trap>();
            EngineHost.RunFrame();
            trap.NextTriggerTime = Alsatix.Networking.NetworkManager.ServerTime;
            EngineHost.RunFrames(30);
            Assert.True(trap.GetComponent<Collider>().enabled);
            Assert.Equal(9, hp.CurrentHP);
        }

        // The brute, on its behaviour tree from the base mod, goes for a player standing near and hurts him (dash,
        // contact, bullets or its clones); the player's bullets kill it.
        [Fact]
        public void BruteAttacksPlayerInRangeAndDiesWhenShot()
        {
            var players = EnterFloor("kill all objective");
            KillEnemies(e => true);
            var player = players[0];
            players[1].transform.position = player.transform.position;
            EngineHost.RunFrames(200); // past the players' respite at the floor's start
            var brute = Object.Instantiate(EnemyCatalog.GetPrefabByName("brute"), player.transform.position + FreeWay(player.transform.position, 3) * 3f, Quaternion.identity);
            brute.GetComponent<Enemy>().CallSetLayerRecursively(Floor);
            brute.GetComponent<Enemy>().CallSetParent("level_0_enemies");
            Follow(players, brute, true);
            var hp = player.GetDestroyable();
            for (int frame = 0; frame < 1200 && hp.CurrentHP == hp.GetMaxHP(); frame++)
            {
                Follow(players, brute);
                EngineHost.RunFrame();
            }
            Assert.True(hp.CurrentHP < hp.GetMaxHP());
            foreach (var p in players)
                p.GetDestroyable().CallSetTemporaryInvincibility(60f);

            for (int frame = 0; frame < 1800 && brute != null; frame++)
            {
                Follow(players, brute);
                LocalGameTests.Aim(Program.Gamepad, brute.transform.position - player.transform.position);
                EngineHost.RunFrame();
            }
            LocalGameTests.Aim(Program.Gamepad, Vector3.zero);
            Assert.True(brute == null);
        }

        // The keygun lies on the floor; a player picks it up, shoots the door across the way out with it, and the
        // objective completes and takes the keygun back.
        [Fact]
        public void KeygunOpensDoorAndCompletesObjective()
        {
            var player = EnterFloor("door and key objective")[0];
            var objective = Object.FindObjectOfType<DoorAndKeyObjective>();
            var key = Object.FindObjectsOfType<LootPickup>().Single(l => l.LootInfo.GunType == "keygun");
            player.transform.position = key.transform.position;
            EngineHost.RunFrames(5);
            Program.Do("press Action1");
            Assert.True(player.Inventory.HasKeygun());

            var door = Object.FindObjectOfType<Door>();
            var way = FreeWay(door.transform.position, 3, 2);
            player.transform.position = door.transform.position + way * 2.5f;
            for (int frame = 0; frame < 600 && door != null; frame++)
            {
                LocalGameTests.Aim(Program.Gamepad, way * -1f);
                EngineHost.RunFrame();
            }
            LocalGameTests.Aim(Program.Gamepad, Vector3.zero);
            EngineHost.RunFrames(10);
            Assert.True(door == null);
            Assert.True(objective.IsObjectiveCompleted());
            Assert.False(player.Inventory.HasKeygun());
        }

        // Each of the set's monsters killed lights one more indicator at the way out; the last one completes the objective.
        [Fact]
        public void KillingTheSetLightsIndicatorsAndCompletesObjective()
        {
            EnterFloor("kill set objective");
            var objective = Object.FindObjectOfType<KillSetOfMonstersObjective>();
            var indicators = Object.FindObjectsOfType<UnlockIndicator>();
            Assert.Matches(@"Vanquish \d sweeper\.", objective.GetObjectiveText());
            Assert.All(indicators, i => Assert.True(i.IsLocked()));
            KillEnemies(e => !e.name.StartsWith("sweeper"));
            Assert.False(objective.IsObjectiveCompleted());

            // Sweepers of the floor's own spawn groups may be among them: a kill of the set lights one indicator as the count drops.
            foreach (var sweeper in Object.FindObjectsOfType<Enemy>().Where(e => e.gameObject.layer == Floor).ToList())
            {
                sweeper.GetComponent<Destroyable>().CallDie();
                EngineHost.RunFrames(2);
                var left = System.Text.RegularExpressions.Regex.Match(objective.GetObjectiveText(), @"Vanquish (\d)");
                Assert.Equal(indicators.Length, indicators.Count(i => !i.IsLocked()) + (left.Success ? int.Parse(left.Groups[1].Value) : 0));
            }
            Assert.True(objective.IsObjectiveCompleted());
            Assert.All(indicators, i => Assert.False(i.IsLocked()));
        }
    }
}
