using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using BetterTags;
using Mapgen.Common;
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

        // An actor turning mid-animation shows the new direction's frames with that direction's material.
        [Fact]
        public void TurningMidAnimationTakesTheNewDirectionsMaterial()
        {
            var catalogs = new GameObject("catalogs").AddComponent<CatalogManager>();
            catalogs.MaterialList = ScriptableObject.CreateInstance<MaterialList>();
            catalogs.MaterialList.Materials = new[] { "front", "back" }.Select(n => new Material((Shader)null) { name = n }).ToList();
            var go = new GameObject("actor");
            go.SetActive(false);
            var actor = go.AddComponent<GameStateTests.Target>();
            actor.Renderer = go.AddComponent<SpriteRenderer>();
            var animator = go.AddComponent<ActorAnimator>();
            animator.Actor = actor;
            animator.Animations = new List<AnimationSet> { new AnimationSet { Name = "walk", Forward = Walk("front"), Backward = Walk("back") } };
            go.SetActive(true);

            animator.Play("walk");
            Assert.Equal("front", actor.Renderer.material.name);
            actor.BackFacing = true;
            animator.UpdateAnimator();
            Assert.Equal("back", actor.Renderer.material.name);
        }

        static SpriteAnimation Walk(string material)
        {
            var walk = ScriptableObject.CreateInstance<SpriteAnimation>();
            walk.MaterialName = material;
            walk.Frames = new List<SpriteAnimationFrame> { new SpriteAnimationFrame(), new SpriteAnimationFrame() };
            return walk;
        }

        // A trail's afterimages take the parent's rotation only where the trail inherits it.
        [Fact]
        public void TrailSpritesTakeTheParentsRotationOnlyWhenInheriting()
        {
            var actor = new GameObject("actor").AddComponent<GameStateTests.Target>();
            actor.Renderer = actor.gameObject.AddComponent<SpriteRenderer>();
            actor.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            var trail = new GameObject("trail").AddComponent<ActorTrailEffect>();
            trail.Parent = actor;
            trail.Sprites = Enumerable.Range(0, 2).Select(i =>
            {
                var sprite = new GameObject("afterimage").AddComponent<ActorTrailSprite>();
                sprite.Renderer = sprite.gameObject.AddComponent<SpriteRenderer>();
                sprite.Renderer.material = new Material((Shader)null);
                sprite.AlphaCurve = sprite.ColorCurve = sprite.FlashCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                return sprite;
            }).ToList();

            trail.SetVisible(true);
            EngineHost.RunFrames(3);
            Assert.All(trail.Sprites, s => Assert.Equal(0f, s.transform.rotation.eulerAngles.z, 3));
            trail.InheritRotation = true;
            EngineHost.RunFrames(3);
            Assert.All(trail.Sprites, s => Assert.Equal(90f, s.transform.rotation.eulerAngles.z, 3));
        }

        // A tile set on a built layer is listed for redrawing at the next update.
        [Fact]
        public void TileSetOnBuiltLayerIsRedrawnAtTheNextUpdate()
        {
            var tilemap = new GameObject("tilemap").AddComponent<Vizier.Tilemap>();
            tilemap.Tileset = new Vizier.Tileset();
            var layer = new Vizier.TilemapLayer(tilemap);
            layer.CreateExplicitLayer(new MapLayer(4, 4));

            layer.SetTile(1, 2, 7);
            layer.UpdateAnimatedTiles(1f / 60f);

            Assert.True(layer.IsDirty);
            Assert.Equal(new[] { layer.GetTileOffset(1, 2) }, layer.GetDirtyTiles(out int count).Take(count));
        }

        // The visibility mask builds its mesh with no image effect in the scene, and hands its texture to one found later.
        [Fact]
        public void VisibilityMaskStartsWithoutImageEffectAndHandsItsTextureToOneFoundLater()
        {
            var mask = new GameObject("vis camera").AddComponent<VisibilityMask>();
            mask.gameObject.AddComponent<Camera>();
            mask.VisMeshObj = new GameObject("vis mesh");
            mask.Filter = mask.VisMeshObj.AddComponent<MeshFilter>();
            mask.Renderer = mask.VisMeshObj.AddComponent<MeshRenderer>();
            mask.NumTris = 8;
            EngineHost.RunFrame();
            Assert.Equal(24, mask.Filter.mesh.vertices.Length);

            var player = new GameObject("player");
            player.SetActive(false);
            mask.Follow = player.AddComponent<Player>();
            var effect = new GameObject("effect").AddComponent<VisibilityImageEffect>();
            effect.Enabled = true;
            EngineHost.RunFrame();
            Assert.Same(mask.RenderTex, effect.VisibilityTexture);
        }

        // Two players far apart side by side: the camera's field of view shows their width at the screen's aspect.
        [Fact]
        public void CameraFieldOfViewFitsPlayersAtTheScreensAspect()
        {
            var camera = new GameObject("camera").AddComponent<Camera>();
            var follow = camera.gameObject.AddComponent<MultiplayerCamera>();
            follow.FOVRange = new Vector2(1f, 179f);
            follow.Players = new[] { 0f, 40f }.Select(x =>
            {
                var player = new GameObject("player").AddComponent<GameStateTests.Target>();
                player.Renderer = player.gameObject.AddComponent<SpriteRenderer>();
                player.transform.position = new Vector3(x, 0f);
                return (Actor)player;
            }).ToList();

            EngineHost.RunFrames(600);
            float vertical = 50f * Screen.height / Screen.width;
            float expected = 2f * Mathf.Atan2(vertical / 2f, 10f) * Mathf.Rad2Deg;
            Assert.InRange(camera.fieldOfView, expected - 0.5f, expected + 0.5f);
        }
    }
}
