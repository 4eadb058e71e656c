using System;
using System.Collections.Generic;
using System.IO;
using Alsatix.Monocles;
using Alsatix.Networking;
using BetterTags;
using Mapgen.Common;
using Powers;
using TinyJSON;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class BehaviorTreeTests
    {
        public BehaviorTreeTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
            Catalog<BehaviorTree>.Clear();
            EnemyLoader.LoadModData(JSON.Load(File.ReadAllText("Mods/base/enemies/placeholder/index.json")), "base", "placeholder", "Mods/base/enemies/placeholder");
            var zone = new GameObject("zone");
            zone.AddTag("zone");
            zone.AddComponent<ZoneObject>().Zone = new Zone { Floors = { new Map(40, 40, MapType.CellularAutomata) { Layer = 9 } } };
            var bullet = EngineHost.CreatePrefab("Enemy Bullet");
            bullet.AddComponent<Bullet>().enabled = false;
            NetworkManager.RegisterPrefab(bullet, false);
        }

        static BehaviorTreeEnemy Spawn(string tree, float x)
        {
            var prefab = EngineHost.CreatePrefab("enemy");
            prefab.layer = 9;
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<BoxCollider>();
            prefab.AddComponent<Destroyable>().HP = 10;
            var animator = prefab.AddComponent<ActorAnimator>();
            var enemy = prefab.AddComponent<BehaviorTreeEnemy>();
            enemy.Renderer = prefab.AddComponent<SpriteRenderer>();
            enemy.Renderer.material = new Material((Shader)null);
            enemy.BehaviorTreeName = tree;
            enemy.Speed = 2;
            enemy.ExplosionPrefab = EngineHost.CreatePrefab("explosion");
            enemy.DeathRattleSFX = "none";
            enemy.LootTable = "none";
            animator.Actor = enemy;
            animator.EventHandler = prefab;
            animator.Animations = new List<AnimationSet> { Anim("idle", null), Anim("run", null), Anim("attack", "fire") };
            var spawned = Object.Instantiate(enemy, new Vector3(x, 10, 0), Quaternion.identity);
            spawned.transform.SetParent(new GameObject("enemies").transform);
            return spawned;
        }

        static AnimationSet Anim(string name, string message)
        {
            var anim = ScriptableObject.CreateInstance<SpriteAnimation>();
            anim.Type = message == null ? SpriteAnimationType.Loop : SpriteAnimationType.OneShot;
            anim.Frames = new List<SpriteAnimationFrame> { new SpriteAnimationFrame(), new SpriteAnimationFrame { Message = message }, new SpriteAnimationFrame() };
            return new AnimationSet { Name = name, Forward = anim, Backward = anim };
        }

        static GameObject[] Shots(BehaviorTreeEnemy enemy)
        {
            return Array.FindAll(Object.FindObjectsOfType<GameObject>(), go => go.GetComponent<Bullet>()?.ShotBy == enemy.gameObject);
        }

        static void RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++) EngineHost.RunFrame();
            Assert.True(done());
        }

        [Fact]
        public void EnemyIdlesFiresAtTargetThenIdlesWhenItIsGone()
        {
            UnityEngine.Random.InitState(1);
            var enemy = Spawn("base-placeholder", 10);
            EngineHost.RunFrames(30);
            Assert.Equal(ActorState.Idle, enemy.CurrentState);

            var target = Spawn("none", 14);
            enemy.AddToAggro(target, 100);
            RunUntil(() => Shots(enemy).Length > 0);

            Object.Destroy(target.gameObject);
            RunUntil(() => enemy.CurrentState == ActorState.Idle);

            enemy.Die();
            EngineHost.RunFrame();
            Assert.True(enemy == null);
        }

        [Fact]
        public void WhileHPAbovePercentageStopsRepeatingItsChildOnceHPDropsBelow()
        {
            var enemy = Spawn("none", 10);
            var target = Spawn("none", 14);
            EngineHost.RunFrame();
            enemy.AddToAggro(target, 100);
            var context = new Context();
            context.Set("parent", enemy);
            var node = new WhileHPAbovePercentage { ParentName = "parent", Threshold = 0.5f, Child = new FireAtTarget { ParentName = "parent", BulletPrefab = "Enemy Bullet" } }.Clone();

            Assert.Equal(ReturnState.Running, node.Tick(context));
            Assert.Equal(ReturnState.Running, node.Tick(context));
            enemy.GetDestroyable().TakeGenericHit(target, 6);
            Assert.Equal(ReturnState.Failure, node.Tick(context));
            Assert.Equal(2, Shots(enemy).Length);
        }

        // A dash ticked while its enemy has no target fails at once, as firing at the target does, and leaves the enemy as it was.
        [Fact]
        public void DashAttackWithoutTargetFails()
        {
            var enemy = Spawn("none", 10);
            EngineHost.RunFrame();
            var context = new Context();
            context.Set("parent", enemy);
            var node = new DashAttack { ParentName = "parent", AttackTime = 0.4f, AttackSpeed = 10, AttackAnim = "attack" }.Clone();

            Assert.Equal(ReturnState.Failure, node.Tick(context));
            Assert.Equal(ActorState.Idle, enemy.CurrentState);
        }

        [Fact]
        public void TreeNamingMissingNodeTypeIsReported()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "bad.json"), "{ \"name\": \"bad\", \"Root\": { \"@type\": \"Alsatix.Monocles.Teleport\" } }");
            var index = JSON.Load("{ \"resources\": { \"behavior_trees\": [\"bad.json\"] } }");

            var error = Assert.Throws<TypeLoadException>(() => EnemyLoader.LoadModData(index, "test", "bad", dir));
            Assert.Contains("Alsatix.Monocles.Teleport", error.Message);
        }
    }
}
