using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using BetterTags;
using Monocles.Example;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class EffectsTests
    {
        public EffectsTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        // In the dungeon, player 1's bullets trail the base mod's emitting particles; the enemies play the mod's idle animation,
        // and its attack animation, whose "fire" frame fires the enemy's bullet.
        [Fact]
        public void PlayedZoneRunsModParticlesAndAnimations()
        {
            LocalGameTests.EnterLocalGame();
            LocalGameTests.EnterDungeon();
            var player = LocalGameTests.Players()[0];
            var map = TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>().GetMapForLayer(player.gameObject.layer);
            var way = new[] { new Vector3(1f, 0f), new Vector3(-1f, 0f), new Vector3(0f, 1f), new Vector3(0f, -1f) }.First(w => new[] { 1f, 2f }.All(d =>
                map.GetTopmostTile((int)(player.transform.position + w * d).x, (int)(player.transform.position + w * d).y) != Mapgen.Common.TileType.Wall));

            LocalGameTests.Aim(Program.Gamepad, way);
            EngineHost.RunFrames(6);
            LocalGameTests.Aim(Program.Gamepad, Vector3.zero);
            Assert.Contains(Object.FindObjectsOfType<Bullet>(), b => b.TagsToHit.Any(t => t.Tag == "enemy") && b.GetComponentInChildren<DataDrivenParticleEffect>() is DataDrivenParticleEffect trail
                && trail.Data.Name == "base-bullet_trail" && trail.Particles.Any(p => p.Alive));
            EngineHost.RunFrames(120);

            var enemies = TagSystem.AllGameObjectsForTag("enemy").Select(e => e.GetComponent<BehaviorTreeEnemy>()).Where(e => e != null).ToList();
            Assert.Contains(enemies, e => e.GetComponent<ActorAnimator>().ActiveAnimationSet.Forward.Name == "base-placeholder-idle");
            // A placeholder enemy of this floor (the floor's other behaviour-tree enemies play other animations), set in its attack range in sight of player 1 across open floor, attacks.
            var at = player.transform.position;
            var enemy = enemies.FirstOrDefault(e => e.gameObject.layer == player.gameObject.layer && e.BehaviorTreeName == "base-placeholder");
            if (enemy == null) // a floor without one: one is spawned there as its spawn groups would
            {
                enemy = Object.Instantiate(EnemyCatalog.GetPrefabByName("placeholder"), at, Quaternion.identity).GetComponent<BehaviorTreeEnemy>();
                enemy.CallSetLayerRecursively(player.gameObject.layer);
                EngineHost.RunFrames(2);
            }
            var animator = enemy.GetComponent<ActorAnimator>();
            // The floor's other enemies go: one that hits it (a Skullclops' dash hits whatever it meets) would become its target.
            foreach (var other in TagSystem.AllGameObjectsForTag("enemy").Where(o => o.layer == enemy.gameObject.layer && o != enemy.gameObject).ToList())
                Object.Destroy(other);
            enemy.transform.position = Enumerable.Range(0, map.Width * map.Height).Select(i => new Vector3(i % map.Width + 0.5f, i / map.Width + 0.5f))
                .First(s => Vector3.Distance(s, at) is > 3f and < 5f && Enumerable.Range(0, 19).Select(k => at + (s - at) * (k / 18f))
                    .All(v => map.GetTopmostTile((int)v.x, (int)v.y) != Mapgen.Common.TileType.Wall) && !Physics.Raycast(s, at - s, 9f, 1 << (player.gameObject.layer + 5)));
            bool attacked = false;
            Bullet shot = null;
            for (int frame = 0; frame < 1800 && shot == null; frame++)
            {
                EngineHost.RunFrame();
                attacked |= animator.IsPlaying && animator.ActiveAnimationSet.Forward.Name == "base-placeholder-attack";
                shot = Object.FindObjectsOfType<Bullet>().FirstOrDefault(b => b.TagsToHit.Any(t => t.Tag == "player") && Vector3.Distance(b.transform.position, enemy.transform.position + new Vector3(0f, 0.5f)) < 0.5f);
            }
            Assert.True(attacked);
            Assert.NotNull(shot);
        }

        // A burst larger than the effect holds emits what it holds; a looping burst emits again only while it plays.
        [Fact]
        public void LoopingBurstEmitsWhatItHoldsOnlyWhilePlaying()
        {
            ModLoader.LoadAllMods();
            LocalGameData.Reset();
            LocalGameData.AddCatalogs(null);
            var effects = new[] { "played", "never played" }.Select(name =>
            {
                var effect = new GameObject(name).AddComponent<DataDrivenParticleEffect>();
                effect.Data = new ParticleData { Name = name, MaterialName = "particle-material", SortingLayer = "Default", MaxParticles = 4, EmitType = ParticleEmitType.Burst,
                    BurstCount = 6, Looping = true, Duration = 0.25f, Emitter = new ParticleEmitter(), ParticleLife = new Vector2(0.05f, 0.05f), SpriteType = ParticleSpriteType.Fixed, FixedSprite = "base-spark" };
                return effect;
            }).ToList();

            effects[0].Play();
            Assert.Equal(4, effects[0].Particles.Count(p => p.Alive));
            effects[0].Stop();
            bool emitted = false;
            for (int frame = 0; frame < 60; frame++)
            {
                EngineHost.RunFrame();
                emitted |= frame > 6 && effects.Any(e => e.Particles.Any(p => p.Alive));
            }
            Assert.False(emitted);
        }
        }
    }
}
