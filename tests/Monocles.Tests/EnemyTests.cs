using System.Linq;
using Alsatix.Monocles;
using BetterTags;
using Monocles.Example;
using UnityEngine;
using Xunit;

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
            var prefab = EngineHost.CreatePrefab("enemy");
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<Destroyable>();
            prefab.AddComponent<ActorAnimator>().Animations = new System.Collections.Generic.List<AnimationSet>();
            var enemy = prefab.AddComponent<StillEnemy>();
            enemy.LootTable = enemy.DeathRattleSFX = "none";
            enemy.ExplosionPrefab = EngineHost.CreatePrefab("explosion");
            enemy.ExplosionPrefab.AddComponent<ZoneContentTests.Remains>();
            enemy = Object.Instantiate(prefab).GetComponent<StillEnemy>();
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
