using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Alsatix.Monocles;
using BetterTags;
using Mapgen.Common;
using Monocles.Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Monocles.Tests
{
    // Each family of enemies coded in a class of its own, met by both players in the airship: placed as the spawn groups
    // place them, a few steps from player 1, each enemy hurts a player, then dies of player 1's shots.
    [Collection("Mods")]
    public class EnemyTests
    {
        public EnemyTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        // Chasers that hurt by touch, the teleporting ghost, the hermit that hides in its vase, the demon that blows up.
        [Fact]
        public void ContactEnemiesHurtPlayersAndDieWhenShot()
        {
            Fight(LocalGameTests.EnterLocalGame(), new Vector3(0.6f, 0f), false, "placeholder_enemy", "speyeball_jr", "ghost", "vase_hermit", "bomb_demon");
        }

        // Enemies that charge at a player: the bat, the skullclops and the mummy with its blade.
        [Fact]
        public void ChargingEnemiesHurtPlayersAndDieWhenShot()
        {
            Fight(LocalGameTests.EnterLocalGame(), new Vector3(3f, 0f), false, "mummybat", "skullclops", "blade_mummy");
        }

        // Enemies that fire bullets at the players, on a frame of their attack animation or with a gun of their own.
        [Fact]
        public void ShootingEnemiesHurtPlayersAndDieWhenShot()
        {
            Fight(LocalGameTests.EnterLocalGame(), new Vector3(3f, 0f), true, "slime_beast", "speyeball", "snaknubis", "sand_pharaoh", "scorpeyeon");
        }

        // The bosses, with their health bar and music: the crab (high in its arena) with its claws, bullets and dashes; the skull
        // with its laser, orbs and shield.
        [Fact]
        public void BossesHurtPlayersAndDieWhenShot()
        {
            var players = LocalGameTests.EnterLocalGame();
            foreach (var player in players)
            {
                player.transform.position += new Vector3(0f, 5f);
            }
            Fight(players, new Vector3(0f, 3f), true, "crabby_bastard");
            Fight(players, new Vector3(4f, 0f), false, "skull_boss");
        }

        // The boss floor is fought against the Skull Boss: once it dies the floor's objective completes and opens the victory way.
        [Fact]
        public void SkullBossDeathOpensVictoryWay()
        {
            LocalGameTests.EnterLocalGame();
            LocalGameTests.EnterDungeon();
            int floor = Enumerable.Range(0, 5).Single(f => TagSystem.GameObjectForTag("objective_level_" + f)?.GetComponent<KillSpecificMonsterObjective>() != null);
            var objective = TagSystem.GameObjectForTag("objective_level_" + floor).GetComponent<KillSpecificMonsterObjective>();
            int layer = (int)ZoneLayer.Level_0 + floor;
            BuiltInCommands.Warp(new[] { floor.ToString() }, new System.Text.StringBuilder());
            EngineHost.RunFrames(60);
            var boss = Object.FindObjectsOfType<SkullBoss>().Single(b => b.gameObject.layer == layer);
            var way = Object.FindObjectsOfType<ZoneTransition>().Single(t => t.gameObject.layer == layer && t.IsVictoryTrigger);
            Assert.True(way.IsLocked);
            boss.GetDestroyable().CallDie();
            EngineHost.RunFrames(60);
            Assert.True(boss == null);
            Assert.True(objective.IsObjectiveCompleted());
            Assert.False(way.IsLocked);
        }

        // A ghost teleports to a free spot around its target and a vase hermit flees to floor around it: with walls all
        // around the target, or no floor around the hermit, each stays where it is (the search ends).
        [Fact]
        public void EnemiesWithNowhereFreeToGoStayWhereTheyAre()
        {
            var zone = new GameObject("zone");
            zone.AddTag("zone");
            zone.AddComponent<ZoneObject>().Zone = new Zone { Floors = { new Map(40, 40, MapType.CellularAutomata) { Layer = 9 } } };
            var ghost = Spawn<Ghost>(new Vector3(10f, 10f));
            ghost.MinRange = 2f;
            ghost.MaxRange = 4f;
            var target = Spawn<Ghost>(new Vector3(20f, 10f));
            ghost.AddToAggro(target, 100, true);
            var walls = new GameObject("walls") { layer = 9 + 5 };
            walls.transform.position = target.transform.position;
            walls.AddComponent<BoxCollider>().size = new Vector3(12f, 12f, 1f);
            var teleport = Task.Run(() => ghost.gameObject.SendMessage("OnTeleport", ghost.GetComponent<ActorAnimator>()));
            Assert.True(teleport.Wait(TimeSpan.FromSeconds(10)), "ghost teleports");
            Assert.Equal(new Vector3(10f, 10f), ghost.transform.position);

            var hermit = Spawn<VaseHermit>(new Vector3(20f, 20f));
            var flee = Task.Run(() => typeof(VaseHermit).GetMethod("FindFleeLocation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hermit, null));
            Assert.True(flee.Wait(TimeSpan.FromSeconds(10)), "hermit finds where to flee");
            Assert.Equal(new Vector3(20f, 20f), flee.Result);
        }

        // A snaknubis looks along the four ways it patrols: a player in line with it, east, west, north or south, makes it fire.
        [Fact]
        public void SnaknubisFiresAtPlayerInLineInEachDirection()
        {
            var snake = Spawn<Snaknubis>(new Vector3(20f, 20f));
            snake.BulletSpawn = snake.transform;
            snake.ViewRange = 10f;
            var player = new GameObject("player") { layer = 9 };
            player.AddTag("player");
            player.AddComponent<BoxCollider>();
            var look = typeof(Snaknubis).GetMethod("CheckTargetActive", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var way in new[] { new Vector3(1f, 0f), new Vector3(-1f, 0f), new Vector3(0f, 1f), new Vector3(0f, -1f) })
            {
                player.transform.position = snake.transform.position + way * 3f;
                look.Invoke(snake, null);
                Assert.True(snake.CurrentState == ActorState.Firing, "fires at a player " + way);
            }
        }

        // A bullet that dies spawns its explosion, owned by its shooter's actor (none if it has no shooter); the explosion hurts
        // each destroyable it reaches, past a collider that has none.
        [Fact]
        public void BulletDiesIntoExplosionThatHurtsWhatItReaches()
        {
            var blast = EngineHost.CreatePrefab("blast").AddComponent<Explosion>();
            blast.ExplosionDamage = 2;
            blast.Radius = 1.5f;
            blast.FilterTags = new string[0];
            var bullet = new GameObject("bullet").AddComponent<Bullet>();
            bullet.enabled = false;
            bullet.ToSpawn = new List<BulletSpawnInfo> { new BulletSpawnInfo { ToSpawn = blast.gameObject } };
            bullet.Die();
            var explosion = Object.FindObjectOfType<Explosion>();
            Assert.Null(explosion.ShotBy);
            Object.Destroy(explosion.gameObject);
            EngineHost.RunFrame();

            new GameObject("trigger").AddComponent<BoxCollider>();
            var crate = new GameObject("crate").AddComponent<Destroyable>();
            crate.HP = 10;
            crate.gameObject.AddComponent<BoxCollider>();
            var shooter = Spawn<Ghost>(new Vector3(10f, 10f));
            bullet = new GameObject("bullet").AddComponent<Bullet>();
            bullet.enabled = false;
            bullet.ToSpawn = new List<BulletSpawnInfo> { new BulletSpawnInfo { ToSpawn = blast.gameObject } };
            bullet.ShotBy = shooter.gameObject;
            bullet.Die();
            Assert.Equal(shooter, Object.FindObjectOfType<Explosion>().ShotBy);
            EngineHost.RunFrame();
            Assert.Equal(8, crate.CurrentHP);
        }

        // An enemy of type T as a prefab is instantiated on floor 0's layer: a body, hit points and an animator.
        static T Spawn<T>(Vector3 at) where T : Enemy
        {
            var prefab = EngineHost.CreatePrefab(typeof(T).Name);
            prefab.layer = 9;
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<BoxCollider>();
            prefab.AddComponent<Destroyable>().HP = 10;
            var animator = prefab.AddComponent<ActorAnimator>();
            animator.Animations = new List<AnimationSet>();
            animator.Actor = prefab.AddComponent<T>();
            return Object.Instantiate((T)animator.Actor, at, Quaternion.identity);
        }

        // An enemy of the test's own that stands still: it neither starts to think nor moves.
        public class StillEnemy : Enemy
        {
            protected override void Start()
            {
            }

            public override void UpdateFromCaller()
            {
            }

            protected override void UpdateForState()
            {
            }
        }

        // An enemy that dies in a game on one machine is gone and leaves one explosion.
        [Fact]
        public void DyingEnemyLeavesOneExplosion()
        {
            var enemy = Spawn<StillEnemy>(Vector3.zero);
            enemy.LootTable = enemy.DeathRattleSFX = "none";
            enemy.ExplosionPrefab = EngineHost.CreatePrefab("explosion");
            enemy.ExplosionPrefab.AddComponent<ZoneContentTests.Remains>();
            enemy.Die();
            EngineHost.RunFrame();
            Assert.True(enemy == null);
            Assert.Single(Object.FindObjectsOfType<ZoneContentTests.Remains>());
        }

        // Each kind of enemy in turn, spawned at an offset from player 1: it hurts a player (both have 100 hit points for it),
        // then player 1 fires at it until it dies; what it leaves is cleared away.
        static void Fight(Player[] players, Vector3 offset, bool shoots, params string[] kinds)
        {
            var shooter = players[0];
            EngineHost.RunFrames(180);
            foreach (var kind in kinds)
            {
                foreach (var player in players)
                {
                    player.GetDestroyable().SetHealthExplicitly(100);
                }
                int layer = shooter.gameObject.layer;
                var enemy = Object.Instantiate(EnemyCatalog.GetPrefabByName(kind), shooter.transform.position + offset, Quaternion.identity)
                    .GetComponent<Enemy>();
                enemy.CallSetLayerRecursively(layer);
                enemy.CallSetParent(Zone.ToTag(layer) + "_enemies");
                bool fired = false;
                for (int frame = 0; frame < 900 && (players.All(p => p.GetDestroyable().CurrentHP == 100) || shoots && !fired); frame++)
                {
                    EngineHost.RunFrame();
                    fired |= Object.FindObjectsOfType<Bullet>().Any(b => b.ShotBy == null || b.ShotBy.GetComponent<Player>() == null);
                }
                Assert.True(players.Any(p => p.GetDestroyable().CurrentHP < 100), kind + " hurts a player");
                Assert.True(fired || !shoots, kind + " fires");
                for (int frame = 0; frame < 1200 && enemy != null; frame++)
                {
                    LocalGameTests.Aim(Program.Gamepad, enemy.transform.position - shooter.transform.position);
                    EngineHost.RunFrame();
                }
                LocalGameTests.Aim(Program.Gamepad, Vector3.zero);
                Assert.True(enemy == null, kind + " dies when shot");
                foreach (var other in TagSystem.AllGameObjectsForTag("enemy").ToList())
                {
                    other.GetComponent<Destroyable>().CallDie();
                }
                EngineHost.RunFrames(60);
            }
        }
    }
}
