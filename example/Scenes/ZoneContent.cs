using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using UnityEngine;
using Vizier;

namespace Monocles.Example
{
    // The engine data of what a dungeon floor holds beyond the placeholder enemy (prefabs Unity would load): the base mod's
    // behaviour-tree enemies (bomber, sweeper, brute) with their beam, blast and slime; the door-and-key and kill-a-set
    // objectives with the door, the keygun's bullet and the unlock indicator; the treasure chest and the trap among the
    // autotiler's props; the characters' coin magnet. Show prints what the players see of them.
    public static class ZoneContent
    {
        const string Sound = "base-ui-select";

        public static void Create()
        {
            var tiler = LocalGameData.ZoneCatalog.Entries[0].Info.Autotilers[0];
            Child(LocalGameData.ZonePrefab, "update caller").AddComponent<UpdateCaller>();
            CreateEffects();
            var bomber = BtEnemy("bomber", 5, 3f, Blast());
            var sweeper = BtEnemy("sweeper", 15, 1.5f, null);
            var brute = BtEnemy("brute", 30, 2f, null);
            // The brute smashes the props it runs into, with its body and its horns.
            var smasher = brute.AddComponent<PropDestroyer>();
            var horns = Child(brute, "horns").AddComponent<CollisionProxy>();
            horns.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
            horns.Handler = smasher;
            horns.ProxyEnter = horns.ProxyStay = true;
            LocalGameData.EnemyList.Prefabs.AddRange(new[] { bomber, sweeper, brute });
            CreateObjectives(tiler, sweeper);
            CreateProps(tiler);
            foreach (var entry in LocalGameData.CharacterCatalog.Entries)
            {
                var magnet = Child(entry.Prefab, "coin magnet").AddComponent<CoinPickupTrigger>();
                magnet.Owner = entry.Prefab.GetComponent<Player>();
                magnet.BaseRange = 1.5f;
                magnet.Collider = magnet.gameObject.AddComponent<SphereCollider>();
                magnet.Collider.isTrigger = true;
            }
        }

        static GameObject Child(GameObject parent, string name, string tag = null) => LocalGameData.Child(parent, name, tag);

        static GameObject Prefab(string name, string tag = null)
        {
            var go = LocalGameData.Prefab(name);
            if (tag != null)
            {
                LocalGameData.Tag(go, tag);
            }
            return go;
        }

        // The animations a behaviour-tree enemy plays, from the base mod's zone_enemies collection (the attack's "fire" frame).
        static GameObject BtEnemy(string name, int hp, float speed, GameObject remains)
        {
            var bt = LocalGameData.EnemyBody<BehaviorTreeEnemy>(name, hp, speed);
            var enemy = bt.gameObject;
            bt.BehaviorTreeName = "base-" + name;
            bt.ExplosionPrefab = remains ?? bt.ExplosionPrefab;
            var animator = enemy.GetComponent<ActorAnimator>();
            animator.Actor = bt;
            animator.EventHandler = enemy;
            animator.Animations = new List<AnimationSet>();
            animator.AnimInfo = new[] { "idle", "run", "attack", "dash", "invisible", "hit:once", "spawn:once", "die:once", "fade_in:once" }.Select(a =>
            {
                var n = a.Split(':');
                return new AnimationSetInfo { Name = n[0], ForwardAnimName = "base-bt-" + n.Last(), BackwardAnimName = "base-bt-" + n.Last() };
            }).ToList();
            return enemy;
        }

        // The bomber's blast (it hurts the players near), the brute's slime (it slows the
        // players in it) and the sweeper's beam.
        static GameObject Blast()
        {
            var blast = Enemies.Explosion("Bomber Blast", 1, 0.5f).gameObject;
            var particles = blast.AddComponent<AutoDestructParticles>();
            particles.Particles = blast.AddComponent<ParticleSystem>();
            particles.Particles.duration = 0.3f;
            return blast;
        }

        static void CreateEffects()
        {
            var slime = Prefab("Brute Slime");
            LocalGameData.Renderer(slime);
            var trigger = slime.AddComponent<SphereCollider>();
            trigger.radius = 0.6f;
            trigger.isTrigger = true;
            var field = slime.AddComponent<EffectField>();
            field.FieldDuration = 3f;
            field.TagsToEffect = new List<string> { "player" };
            field.ToApply = new StatusEffect { Type = StatusEffectType.Speed, Duration = 1f, SlowRate = 0.5f };

            var beam = Prefab("BeamPrefab");
            beam.AddComponent<Alsatix.Networking.NetworkedObject>();
            beam.AddComponent<NetTransformComponent>();
            beam.AddComponent<Beam>().TagsToHit = new List<string>();
        }

        // The door-and-key objective (its doors come from the autotiler; the keygun's bullets break them) and the kill-a-set one.
        static void CreateObjectives(Autotiler tiler, GameObject setEnemy)
        {
            var keyBullet = LocalGameData.CreateBullet("Key Bullet", 5, "door", "enemy", "prop");
            var keygun = LocalGameData.GunCatalog.Entries.Single(e => e.Name == "keygun").Prefab;
            keygun.GetComponent<Gun>().Bullet = keyBullet;
            keygun.AddComponent<Key>();
            foreach (var bullet in LocalGameData.GunCatalog.Entries.Select(e => e.Prefab.GetComponent<Gun>().Bullet).Distinct().Where(b => b != keyBullet))
            {
                bullet.GetComponent<Bullet>().TagsToHit.Add(new HitTagSettings { Tag = "prop", Damage = 5, ShouldDamage = true });
            }
            tiler.Info.FrontDoorPrefab = Door("Front Door", new Vector3(3f, 1f, 1f));
            tiler.Info.SideDoorPrefab = Door("Side Door", new Vector3(1f, 3f, 1f));
            var doorObjective = Prefab("door and key objective").AddComponent<DoorAndKeyObjective>();
            doorObjective.KeyPrefab = "base-loot_gun_keygun";

            var indicator = Prefab("Unlock Indicator").AddComponent<UnlockIndicator>();
            indicator.gameObject.AddComponent<Alsatix.Networking.NetworkedObject>();
            indicator.Renderer = LocalGameData.Renderer(indicator.gameObject);
            indicator.LockedSprite = LocalGameData.Blank();
            indicator.UnlockedSprite = LocalGameData.Blank();
            indicator.Particles = indicator.gameObject.AddComponent<ParticleSystem>();
            var killSet = Prefab("kill set objective").AddComponent<KillSetOfMonstersObjective>();
            killSet.EnemyToSpawn = setEnemy;
            killSet.IndicatorToSpawn = indicator.gameObject;
            killSet.MinSpawnCount = 2;
            killSet.MaxSpawnCount = 4;
            killSet.ClearSpaceRadius = 1;
            doorObjective.gameObject.AddComponent<Alsatix.Networking.NetworkedObject>();
            killSet.gameObject.AddComponent<Alsatix.Networking.NetworkedObject>();
            LocalGameData.ZoneCatalog.Entries[0].Info.AvailableObjectives.AddRange(new[] { doorObjective.gameObject, killSet.gameObject });
        }

        // A door across the way to the exit: solid, its lock (a proxy of its health) is what the keygun's bullets hit.
        static GameObject Door(string name, Vector3 size)
        {
            var door = Prefab(name);
            door.AddComponent<Alsatix.Networking.NetworkedObject>();
            door.AddComponent<BoxCollider>().size = size;
            LocalGameData.Renderer(door);
            door.AddComponent<Destroyable>().HP = 10;
            door.AddComponent<Prop>().SpecialLootHandling = true;
            door.AddComponent<Door>();
            var lockCollider = Child(door, "lock", "door").AddComponent<BoxCollider>();
            lockCollider.size = size + new Vector3(0.2f, 0.2f, 0f);
            lockCollider.isTrigger = true;
            lockCollider.gameObject.AddComponent<DestroyableProxy>().ParentDest = door.GetComponent<Destroyable>();
            return door;
        }

        // The props: the treasure chest (a large prop, opened by shooting it) and the trap (a small one, its spikes up on
        // its animation's frames, the click a frame sound).
        static void CreateProps(Autotiler tiler)
        {
            var props = tiler.Info.InteriorDesigner.Props;
            var crate = props.SmallProps.Entries[0].PropPrefab;

            var chest = Prefab("Treasure Chest", "prop");
            chest.AddComponent<Alsatix.Networking.NetworkedObject>();
            chest.AddComponent<BoxCollider>().size = new Vector3(1f, 0.8f, 1f);
            var destroyable = chest.AddComponent<Destroyable>();
            destroyable.HP = 10;
            destroyable.SpecialHandling = true;
            var treasure = chest.AddComponent<TreasureChest>();
            treasure.SpecialLootHandling = true;
            treasure.LootCount = 5;
            treasure.RequiredSpawns = new List<string> { "base-lvl0_rare" };
            treasure.Animator = chest.AddComponent<SpriteAnimator>();
            treasure.Animator.Renderer = LocalGameData.Renderer(chest);
            treasure.Animator.EventHandler = chest;
            treasure.Animator.AnimationList = new List<SpriteAnimation> { LocalGameData.Animation("treasure chest large-open", SpriteAnimationType.OneShot, (0.3f, null)) };
            var large = ScriptableObject.CreateInstance<PropGenerator>();
            large.Entries = new List<PropGenerator.PropGeneratorEntry> { new PropGenerator.PropGeneratorEntry { Chance = 2, PropPrefab = crate }, new PropGenerator.PropGeneratorEntry { Chance = 1, PropPrefab = chest } };
            props.LargeProps = large;

            var trapObject = Prefab("Trap", "trap");
            trapObject.AddComponent<Alsatix.Networking.NetworkedObject>();
            var spikes = trapObject.AddComponent<SphereCollider>();
            spikes.isTrigger = true;
            spikes.enabled = false;
            trapObject.AddComponent<Destroyable>().Invincible = true;
            trapObject.AddComponent<Prop>();
            var trap = trapObject.AddComponent<Trap>();
            trap.Damage = 1;
            trap.Knockback = 0.3f;
            trap.BetweenTriggerTime = 2f;
            trap.IdleAnimation = "trap-idle";
            trap.ActiveAnimation = "trap-active";
            trap.Animator = trapObject.AddComponent<SpriteAnimator>();
            trap.Animator.Renderer = LocalGameData.Renderer(trapObject);
            trap.Animator.EventHandler = trapObject;
            trap.Animator.AnimationList = new List<SpriteAnimation>
            {
                LocalGameData.Animation(trap.IdleAnimation, SpriteAnimationType.Loop, (0.5f, null)),
                LocalGameData.Animation(trap.ActiveAnimation, SpriteAnimationType.OneShot, (0.2f, null), (0.1f, "PlayClip"), (0.4f, "ActivateTrigger"), (0.1f, "DeactivateTrigger"))
            };
            var click = trapObject.AddComponent<AnimationSoundTrigger>();
            click.SFXName = Sound;
            click.ToPlay = trapObject.AddComponent<AudioSource>();
            props.SmallProps.Entries.Add(new PropGenerator.PropGeneratorEntry { Chance = 0.05f, PropPrefab = trapObject });
        }

        // What the players see of the floor they are on, near them: each enemy and its state (moving, attacking, dashing) with
        // the animation it plays (a dash, a clone's fade-in), its beam and its death, the traps' spikes and whom they hurt, and the chests and doors (gone once opened or broken); the players' health is View's.
        static readonly Dictionary<Object, string> _seen = new Dictionary<Object, string>();
        static readonly Dictionary<Object, string> _names = new Dictionary<Object, string>();
        static readonly Dictionary<Player, int> _hp = new Dictionary<Player, int>();
        static ZoneObject _zone;

        public static void Show()
        {
            var zone = Object.FindObjectOfType<ZoneObject>();
            if (!ReferenceEquals(zone, _zone))
            {
                _zone = zone;
                _seen.Clear();
                _names.Clear();
                _hp.Clear();
            }
            View.Forget(_seen, (gone, seen) =>
            {
                if (gone is Enemy || gone is Door || gone is TreasureChest)
                {
                    Print(_names[gone] + (gone is Enemy ? ": dies" : gone is Door ? ": broken" : ": opened"));
                }
            });
            var players = Object.FindObjectsOfType<Player>();
            bool Near(Component c, float range) => players.Any(p => p.gameObject.layer == c.gameObject.layer && Vector3.Distance(p.transform.position, c.transform.position) < range);
            foreach (var e in Object.FindObjectsOfType<Enemy>().Where(e => e.CurrentState != ActorState.Unset && (Near(e, 10f) || _seen.ContainsKey(e))))
            {
                var animation = e.GetComponent<ActorAnimator>().ActiveAnimationSet?.Name;
                See(e, null, e.CurrentState + (animation == null || animation == "idle" || animation == "run" ? "" : ", " + animation));
            }
            foreach (var b in Object.FindObjectsOfType<Beam>().Where(b => b.Owner != null && _seen.ContainsKey(b.Owner)))
            {
                See(b, "beam of " + _names[b.Owner], b.IsRunning() ? "sweeping" : "off");
            }
            foreach (var t in Object.FindObjectsOfType<Trap>().Where(t => Near(t, 2f)))
            {
                See(t, null, t.GetComponent<Collider>().enabled ? "spikes up" : "spikes down");
            }
            foreach (var p in players)
            {
                int hp = p.GetDestroyable().CurrentHP;
                var trap = Object.FindObjectsOfType<Trap>().FirstOrDefault(t => _hp.TryGetValue(p, out int old) && old > hp && Near(t, 2f)
                    && t.Animator.ToPlay != null && t.Animator.ToPlay.Name == t.ActiveAnimation && Vector3.Distance(t.transform.position, p.transform.position) < 1f);
                if (trap != null)
                {
                    Print(_names[trap] + ": hits P" + (p.GetPlayerNumber() + 1));
                }
                _hp[p] = hp;
            }
            foreach (var prop in Object.FindObjectsOfType<Prop>().Where(p => (p is TreasureChest || p.GetComponent<Door>() != null) && Near(p, 8f)))
            {
                See(prop is TreasureChest ? prop : prop.GetComponent<Door>(), null, "there");
            }
        }

        static void See(Object source, string what, string value)
        {
            if (!_names.ContainsKey(source))
            {
                _names[source] = what ?? source.name.Replace("(Clone)", "").ToLowerInvariant() + " " + (_names.Count + 1);
            }
            if (_seen.TryGetValue(source, out string old) && old == value)
            {
                return;
            }
            _seen[source] = value;
            Print(_names[source] + ": " + value);
        }

        static void Print(string text)
        {
            System.Console.WriteLine(text);
        }
    }
}
