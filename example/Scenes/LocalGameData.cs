using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsatix.Monocles;
using Alsatix.Monocles.Gen2;
using Alsatix.Networking;
using Auditory;
using BetterTags;
using UnityEngine;
using Vizier;

namespace Monocles.Example
{
    // The engine data of the local game (what Unity loads from prefab and ScriptableObject assets): the catalogs
    // filled from the base mod, the characters, guns, bullets, enemies, loot, objectives, transitions and shop,
    // and the zone prefab with its five level roots. Blank placeholder art throughout.
    public static class LocalGameData
    {
        public static readonly string[] Characters = { "monobot", "monoclops", "monodrone", "monoghost" };

        public static ZoneCatalog ZoneCatalog;
        public static CharacterCatalog CharacterCatalog;
        public static GunCatalog GunCatalog;
        public static EnemyList EnemyList;
        public static MaterialList MaterialList;
        public static GameObject ZonePrefab, EnemyPrefab;

        // The one sound of the base mod, played where the game names one.
        const string Sound = "base-ui-select";

        static bool _created;

        public static void Reset()
        {
            _created = false;
        }

        // The scene object holding the catalogs (each game scene has one). The mods must be loaded first.
        public static CatalogManager AddCatalogs(GameObject parent)
        {
            Create();
            var catalogs = Scenes.New("Catalogs", parent).AddComponent<CatalogManager>();
            catalogs.ZoneCatalog = ZoneCatalog;
            catalogs.CharacterCatalog = CharacterCatalog;
            catalogs.GunCatalog = GunCatalog;
            catalogs.EnemyList = EnemyList;
            catalogs.MaterialList = MaterialList;
            CatalogManager.Instance = catalogs;
            return catalogs;
        }

        static void Create()
        {
            if (_created)
            {
                return;
            }
            _created = true;

            MaterialList = ScriptableObject.CreateInstance<MaterialList>();
            MaterialList.Materials = new[] { "particle-material", "debug-draw-material" }.Select(n => new Material((Shader)null) { name = n }).ToList();
            EnemyPrefab = CreateEnemy("placeholder");
            EnemyList = ScriptableObject.CreateInstance<EnemyList>();
            EnemyList.Prefabs = new List<GameObject> { EnemyPrefab };
            CreateBullet("Enemy Bullet", 1, "player");
            Enemies.Create(EnemyList);
            CreateGuns();
            CreateCharacters();
            CreateLoot();
            CreateZones();
            ZoneContent.Create();
        }

        public static Sprite Blank()
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        }

        public static GameObject Prefab(string name)
        {
            var go = EngineHost.CreatePrefab(name);
            NetworkManager.RegisterPrefab(go, false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name, string tag = null)
        {
            var go = Scenes.New(name, parent);
            if (tag != null)
            {
                Tag(go, tag);
            }
            return go;
        }

        // A tag set on an object, as the editor stores it: registered when the object wakes.
        public static void Tag(GameObject go, string tag)
        {
            (go.GetComponent<Tag>() ?? go.AddComponent<Tag>()).m_tagList.Add(tag);
        }

        public static SpriteRenderer Renderer(GameObject go)
        {
            var r = go.AddComponent<SpriteRenderer>();
            r.sprite = Blank();
            r.sharedMaterial = new Material((Shader)null);
            return r;
        }

        // The animations the scripts play, each a one-frame loop of blank art (one-shot for those that end).
        static void Animate(Actor actor, params string[] oneShots)
        {
            var animator = actor.GetComponent<ActorAnimator>() ?? actor.gameObject.AddComponent<ActorAnimator>();
            animator.Actor = actor;
            animator.EventHandler = actor.gameObject;
            animator.Animations = new List<AnimationSet>();
            foreach (var name in new[] { "idle", "run", "attack", "hit", "spawn", "die", "dead", "dead-no-lives", "dead-with-lives", "respawn" })
            {
                var anim = new SpriteAnimation
                {
                    Name = name,
                    Type = oneShots.Contains(name) ? SpriteAnimationType.OneShot : SpriteAnimationType.Loop,
                    Frames = new List<SpriteAnimationFrame> { new SpriteAnimationFrame { Sprite = Blank(), Duration = 0.25f } }
                };
                animator.Animations.Add(new AnimationSet { Name = name, Forward = anim, Backward = anim });
            }
        }

        // The animations the scripts play, each the mod's animation of that name ("<collection>-<name>", e.g. base-placeholder-idle).
        public static void AnimateFromMod(Actor actor, string collection, params string[] names)
        {
            var animator = actor.GetComponent<ActorAnimator>() ?? actor.gameObject.AddComponent<ActorAnimator>();
            animator.Actor = actor;
            animator.EventHandler = actor.gameObject;
            animator.AnimInfo = names.Select(n => new AnimationSetInfo { Name = n, ForwardAnimName = collection + "-" + n, BackwardAnimName = collection + "-" + n }).ToList();
        }

        static GameObject CreateEnemy(string name)
        {
            Renderer(Prefab("Enemy Remains"));
            var bt = EnemyBody<BehaviorTreeEnemy>(name, 10, 2f);
            bt.BehaviorTreeName = "base-placeholder";
            AnimateFromMod(bt, "base-placeholder", "idle", "run", "attack");
            return bt.gameObject;
        }

        // An enemy of type T as every enemy prefab has it: tagged, networked, a solid body, hit points, blank art, the
        // players seen within 10 tiles, a touch that hurts, a death rattle and the remains it leaves.
        internal static T EnemyBody<T>(string name, int hp, float speed) where T : Enemy
        {
            var go = Prefab(name);
            Tag(go, "enemy");
            go.AddComponent<NetworkedObject>();
            go.AddComponent<SphereCollider>().radius = 0.4f;
            go.AddComponent<Rigidbody>();
            go.AddComponent<AudioSource>();
            var enemy = go.AddComponent<T>();
            enemy.Renderer = Renderer(go);
            enemy.VisibleName = name;
            enemy.Speed = speed;
            enemy.ViewRange = 10f;
            enemy.ContactDamage = 1;
            enemy.DeathRattleSFX = Sound;
            enemy.ExplosionPrefab = NetworkManager.FindPrefab("Enemy Remains");
            go.GetComponent<Destroyable>().HP = hp;
            return enemy;
        }

        internal static GameObject CreateBullet(string name, int damage, params string[] targetTags)
        {
            var go = Prefab(name);
            var collider = go.AddComponent<SphereCollider>();
            collider.radius = 0.15f;
            collider.isTrigger = true;
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            var bullet = go.AddComponent<Bullet>();
            bullet.Renderer = Renderer(go);
            bullet.Life = 1.5f;
            bullet.Speed = 12f;
            bullet.MaxHitCount = 1;
            bullet.VelocityCurve = bullet.ScaleOverTime = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
            bullet.TagsToHit = targetTags.Select(t => new HitTagSettings { Tag = t, Damage = damage, ShouldDamage = true }).ToList();
            bullet.BulletLevels = Enumerable.Repeat(bullet.Renderer.sprite, 4).ToArray(); // one for each combo level
            bullet.ParticleTrail = "base-bullet_trail";
            return go;
        }

        // The GunCatalog: the base mod's weapons, each also serving the gun names the game's data uses
        // without a weapon of their own (the starting "revolver", the loot's "keygun").
        static void CreateGuns()
        {
            var bullet = CreateBullet("Player Bullet", 5, "enemy", "respawn_target");
            GunCatalog = ScriptableObject.CreateInstance<GunCatalog>();
            GunCatalog.Entries = new List<GunCatalogEntry>();
            foreach (var index in Directory.GetFiles("Mods/base/weapons", "index.json", SearchOption.AllDirectories))
            {
                var gunData = TinyJSON.JSON.Load(File.ReadAllText(index));
                var name = (string)gunData["name"];
                var data = gunData["gun"];
                foreach (var gunName in GunCatalog.Entries.Count == 0 ? new[] { name, "revolver", "keygun" } : new[] { name })
                {
                    var go = Prefab("gun " + gunName);
                    var gun = go.AddComponent<Gun>();
                    gun.id = gunName;
                    gun.Type = (GunType)System.Enum.Parse(typeof(GunType), (string)data["type"]);
                    gun.FireRate = (float)data["fire_rate"];
                    gun.TimePerFuel = (float)data["time_per_fuel"];
                    gun.BulletAngles = new[] { 0f };
                    gun.FlashDuration = (float)data["flash_duration"];
                    gun.SelectedSprite = (string)data["selected_sprite"];
                    gun.UnselectedSprite = (string)data["unselected_sprite"];
                    gun.HeatBuffer = 100f;
                    gun.HeatPerBullet = 8f;
                    gun.CooldownPerSecond = 50f;
                    gun.CooldownDelay = 0.5f;
                    gun.OverheatPenalty = 1.5f;
                    gun.Bullet = bullet;
                    gun.FireSFX = Sound;
                    go.AddComponent<AudioSource>();
                    gun.SpawnPoint = Child(go, "spawn point").transform;
                    gun.SpawnPoint.localPosition = new Vector3(0.5f, 0f, 0f);
                    gun.GunSprite = Renderer(go);
                    gun.MuzzleFlash = Child(go, "muzzle flash");
                    gun.MuzzleFlashSprite = Renderer(gun.MuzzleFlash);
                    GunCatalog.Entries.Add(new GunCatalogEntry { Name = gunName, Prefab = go, SpawnType = "base-loot_gun_" + gunName });
                }
            }
        }

        static void CreateCharacters()
        {
            CharacterCatalog = ScriptableObject.CreateInstance<CharacterCatalog>();
            CharacterCatalog.Entries = new List<CharacterCatalogEntry>();
            Renderer(Prefab("Dash Cloud"));
            var respawn = Prefab("Respawn Target");
            respawn.AddComponent<NetworkedObject>();
            respawn.AddComponent<SphereCollider>().isTrigger = true;
            Tag(respawn, "respawn_target");
            respawn.AddComponent<RespawnTarget>();
            respawn.AddComponent<Destroyable>().HP = 3;
            Renderer(respawn);
            foreach (var id in Characters)
            {
                var go = Prefab("character " + id);
                Tag(go, "player");
                go.AddComponent<NetworkedObject>();
                go.AddComponent<SphereCollider>().radius = 0.35f;
                go.AddComponent<Rigidbody>();
                go.AddComponent<AudioSource>();
                var player = go.AddComponent<Player>();
                player.Renderer = Renderer(go);
                player.Speed = 5f;
                player.CanKnockback = true;
                player.KnockbackDistance = 0.5f;
                player.KnockbackTime = 0.1f;
                player.DashSpeed = 15f;
                player.DashTime = 0.1f;
                player.DashRechargeTime = 1.5f;
                player.PlayerColorSchemes = Enumerable.Range(0, 4).Select(i => new Texture2D(1, 1)).ToList();
                player.PlayerCircleColors = new[] { Color.red, Color.blue, Color.green, Color.yellow };
                player.PlayerCircle = Renderer(Child(go, "circle"));
                player.RespawnPrefab = respawn;
                player.GunAttachPoint = Child(go, "gun attach point");
                var destroyable = go.AddComponent<Destroyable>();
                destroyable.HP = 6;
                var inventory = go.AddComponent<Inventory>();
                inventory.Player = player;
                inventory.Guns = new List<string>();
                inventory.Items = new List<Item>();
                player.Inventory = inventory;
                Animate(player, "respawn");

                var pickup = Child(go, "pickup indicator").AddComponent<PickupIndicator>();
                pickup.Player = go;
                pickup.Root = Child(pickup.gameObject, "root");
                pickup.ButtonIndicator = Child(pickup.Root, "button");
                pickup.WeaponNameLabel = Scenes.Label(pickup.Root, "PickupName", "");
                player.PickupIndicator = pickup;
                var purchase = Child(go, "purchase dialog").AddComponent<PurchaseDialog>();
                purchase.Player = player;
                purchase.UIRoot = Child(purchase.gameObject, "root");
                purchase.ButtonIndicator = Child(purchase.UIRoot, "button");
                purchase.NameLabel = Scenes.Label(purchase.UIRoot, "PurchaseName", "");
                purchase.CostLabel = Scenes.Label(purchase.UIRoot, "PurchaseCost", "");
                purchase.CoinLabel = Scenes.Label(purchase.UIRoot, "PurchaseCoins", "");
                player.PurchaseIndicator = purchase;
                var notifier = Child(go, "item notifier").AddComponent<ItemEquippedNotifier>();
                notifier.Player = player;
                notifier.Panel = notifier.gameObject.AddComponent<UIPanel>();
                notifier.TitleLabel = Scenes.Label(notifier.gameObject, "ItemTitle", "");
                notifier.BodyLabel = Scenes.Label(notifier.gameObject, "ItemBody", "");
                player.ItemNotifier = notifier;
                var footsteps = Child(go, "footsteps");
                footsteps.AddComponent<AudioSource>();
                player.Footsteps = footsteps.AddComponent<SoundEffectPlayer>();
                player.Footsteps.SFXName = Sound;
                var dash = Child(go, "dash effect").AddComponent<ActorTrailEffect>();
                dash.Parent = player;
                dash.Renderer = player.Renderer;
                dash.Sprites = new List<ActorTrailSprite>();
                for (int i = 0; i < 3; i++)
                {
                    var trail = Child(dash.gameObject, "trail " + i).AddComponent<ActorTrailSprite>();
                    trail.Renderer = Renderer(trail.gameObject);
                    trail.AlphaCurve = trail.ColorCurve = trail.FlashCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                    trail.TintColor = Color.white;
                    dash.Sprites.Add(trail);
                }
                player.DashEffect = dash;
                player.DashCloudPrefab = "Dash Cloud";
                var combo = Child(go, "combo effect").AddComponent<SpriteAnimator>();
                combo.Renderer = Renderer(combo.gameObject);
                combo.AnimationList = new[] { "Weapon Combo Up", "Weapon Combo Down" }.Select(name => Animation(name, SpriteAnimationType.OneShot, (0.25f, null))).ToList();
                player.ComboEffect = combo;
                player.ComboUpSFX = player.ComboDownSFX = Sound;
                player.Vibration = Child(go, "vibration").AddComponent<VibrationController>();
                player.Vibration.Player = player;
                CreateRelicSwitching(go, player);
                Scenes.TombstoneBubble(go, player);

                CharacterCatalog.Entries.Add(new CharacterCatalogEntry { Id = id, Prefab = go, SampleSprite = Blank(), CharacterSelectName = id, Palettes = player.PlayerColorSchemes.ToArray() });
            }
        }

        // An animation of blank frames (a frame's message is sent to its object as the frame shows).
        public static SpriteAnimation Animation(string name, SpriteAnimationType type, params (float duration, string message)[] frames)
        {
            var animation = ScriptableObject.CreateInstance<SpriteAnimation>();
            animation.name = animation.Name = name;
            animation.Type = type;
            animation.Frames = frames.Select(f => new SpriteAnimationFrame { Sprite = Blank(), Duration = f.duration, Message = f.message }).ToList();
            return animation;
        }

        static void CreateRelicSwitching(GameObject go, Player player)
        {
            RelicSwitching(go, "relic switching").Player = player;
        }

        // One player's relic switching dialog: three slots and the info panel of the selected one.
        public static RelicSwitchingUI RelicSwitching(GameObject parent, string name)
        {
            var ui = Child(parent, name).AddComponent<RelicSwitchingUI>();
            ui.Root = Child(ui.gameObject, "root");
            ui.ButtonIndicator = Child(ui.Root, "button");
            ui.UpgradeButtonIndicator = Child(ui.Root, "upgrade button");
            var info = Child(ui.Root, "info").AddComponent<RelicInfoPanel>();
            info.BuyButtonIndicator = Child(info.gameObject, "buy button");
            info.BuyLabel = Scenes.Label(info.gameObject, name + " buy", "");
            info.CoinSprite = Child(info.gameObject, "coin").AddComponent<UI2DSprite>();
            info.RelicSprite = Child(info.gameObject, "relic").AddComponent<UI2DSprite>();
            info.RelicName = Scenes.Label(info.gameObject, name + " relic", "");
            info.RelicDescription = Scenes.Label(info.gameObject, name + " description", "");
            info.RelicLevel = Scenes.Label(info.gameObject, name + " level", "");
            info.UpgradeCost = Scenes.Label(info.gameObject, name + " upgrade cost", "");
            info.UpgradeLevelInfo = Scenes.Label(info.gameObject, name + " upgrade", "");
            ui.CurrentRelicInfo = info;
            ui.Slots = new RelicSlotSwitcher[3];
            for (int i = 0; i < 3; i++)
            {
                var slot = Child(ui.Root, "slot " + i).AddComponent<RelicSlotSwitcher>();
                slot.Parent = ui;
                slot.Arrows = new[] { Child(slot.gameObject, "up").AddComponent<UISprite>(), Child(slot.gameObject, "down").AddComponent<UISprite>() };
                slot.BackgroundSprite = slot.gameObject.AddComponent<UISprite>();
                slot.RelicSprite = Child(slot.gameObject, "relic").AddComponent<UI2DSprite>();
                slot.DefaultColor = Color.white;
                slot.SelectedColor = Color.yellow;
                ui.Slots[i] = slot;
            }
            ui.Root.SetActive(false);
            ui.ButtonIndicator.SetActive(false);
            return ui;
        }

        static void CreateLoot()
        {
            var loot = Prefab("Loot Prefab");
            Tag(loot, "loot");
            loot.AddComponent<NetworkedObject>();
            loot.AddComponent<SphereCollider>().isTrigger = true;
            loot.AddComponent<AudioSource>();
            var pickup = loot.AddComponent<LootPickup>();
            pickup.PickupSFX = Sound;
            pickup.Sprite = Renderer(loot);
            pickup.Anim = loot.AddComponent<SpriteAnimator>();
            pickup.Anim.Renderer = pickup.Sprite;
            pickup.OnPickupParticles = "base-loot_pickup";
            pickup.HighlightObject = Child(loot, "highlight");
            pickup.HighlightSprite = Renderer(pickup.HighlightObject);
            pickup.TierColors = new List<Color> { Color.white, Color.white, Color.green, Color.blue };
            pickup.TierParticles = new List<string> { null, "base-loot_tier", "base-loot_tier", "base-loot_tier" };
            loot.AddComponent<ShopItem>().LootItem = pickup;
        }

        // The ZoneCatalog (one ZoneInfo per zone of the base mod, the hub airship and the zones to play, found by its name with and
        // without the mod's prefix), the objectives and the zone prefab with its five level roots.
        static void CreateZones()
        {
            var killAll = Prefab("kill all objective").AddComponent<KillAllEnemiesObjective>();
            killAll.MaxRequiredEnemies = 10;
            killAll.RequiredPercentage = 0.5f;
            var boss = Prefab("boss objective").AddComponent<KillSpecificMonsterObjective>();
            boss.ToSpawn = Enemies.Boss;
            var objectives = new List<GameObject> { killAll.gameObject, Prefab("exit objective").AddComponent<SimpleExitObjective>().gameObject };
            objectives.Append(boss.gameObject).ToList().ForEach(o => o.AddComponent<NetworkedObject>());
            var autotilers = new List<Autotiler> { CreateAutotiler() };
            ZoneCatalog = ScriptableObject.CreateInstance<ZoneCatalog>();
            ZoneCatalog.Entries = new List<ZoneCatalogEntry>();
            var mods = Directory.GetFiles("Mods/base/zones", "index.json", SearchOption.AllDirectories)
                .Select(f => TinyJSON.JSON.Load(File.ReadAllText(f)).Make<ZoneModInfo>());
            foreach (var name in ModLoader.GetZoneList().Prepend("base-airship"))
            {
                var shortName = name.Substring(name.IndexOf('-') + 1);
                var mod = mods.First(m => m.name == shortName);
                var info = new ZoneInfo
                {
                    Identifier = shortName, VisibleName = mod.VisibleName, LevelPrefix = mod.LevelPrefix, ShowLevelIntro = mod.ShowLevelIntro,
                    ZoneMod = name, Autotilers = autotilers, AvailableObjectives = objectives,
                    BossObjective = boss.gameObject, BackgroundColor = Color.black, ZoneMusic = AudioClip.Create(shortName + "_music", 44100, 1, 44100, false),
                    LevelSprite = Blank()
                };
                ZoneCatalog.Entries.Add(new ZoneCatalogEntry { Name = shortName, Info = info });
                ZoneCatalog.Entries.Add(new ZoneCatalogEntry { Name = name, Info = info });
            }

            ZonePrefab = Prefab("zone");
            Tag(ZonePrefab, "zone");
            var zone = ZonePrefab.AddComponent<ZoneObject>();
            zone.Zone = new Zone();
            zone.MapObjects = new List<MapObject>();
            for (var i = 0; i < 5; i++)
            {
                var level = Child(ZonePrefab, "level_" + i, "level_" + i);
                var mapObject = level.AddComponent<MapObject>();
                mapObject.PropRoot = Child(level, "level_" + i + "_props", "level_" + i + "_props");
                mapObject.EnemyRoot = Child(level, "level_" + i + "_enemies", "level_" + i + "_enemies");
                mapObject.EffectRoot = Child(level, "level_" + i + "_effects", "level_" + i + "_effects");
                foreach (var t in level.GetComponentsInChildren<Transform>())
                {
                    t.gameObject.layer = 9 + i;
                }
                zone.MapObjects.Add(mapObject);
            }

            Prefab("Column Prefab");
            // The airship's map table, where the players' relics are switched.
            var mapFloor = Prefab("Map Floor Prefab");
            Renderer(mapFloor);
            mapFloor.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
            mapFloor.GetComponent<BoxCollider>().isTrigger = true;
            var relicTrigger = mapFloor.AddComponent<RelicUITrigger>();
            relicTrigger.Dialog = Child(mapFloor, "prompt").AddComponent<InteractionDialog>();
            relicTrigger.Dialog.Root = Child(relicTrigger.Dialog.gameObject, "root");
            relicTrigger.Dialog.ButtonIndicator = Child(relicTrigger.Dialog.Root, "button");
            relicTrigger.Dialog.Root.SetActive(false);
            var hubTransition = Prefab("Hub Transition Prefab").AddComponent<HubTransition>();
            hubTransition.BaseSprite = hubTransition.LockedSprite = hubTransition.NotifierSprite = Renderer(hubTransition.gameObject);
            hubTransition.UnknownSprites = new[] { Blank() };
            hubTransition.gameObject.AddComponent<NetworkedObject>();
            hubTransition.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        }

        static Autotiler CreateAutotiler()
        {
            var props = ScriptableObject.CreateInstance<PropGenerator>();
            var crate = Prefab("Crate");
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<NetworkedObject>();
            crate.AddComponent<Destroyable>().HP = 10;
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
                EntrancePrefab = Prefab("entrance"), ShopTablePrefab = Prefab("shop table")
            };
            tiler.Info.EntrancePrefab.AddComponent<BoxCollider>();
            tiler.Info.EntrancePrefab.AddComponent<NetworkedObject>();
            tiler.Info.EntrancePrefab.AddComponent<Destroyable>().Invincible = true;
            tiler.Info.EntrancePrefab.AddComponent<Prop>();
            Renderer(tiler.Info.EntrancePrefab);
            tiler.Info.ShopTablePrefab.AddComponent<NetworkedObject>();
            var table = tiler.Info.ShopTablePrefab.AddComponent<ShopTable>();
            table.ItemAttachPoint = Child(table.gameObject, "attach point");
            return tiler;
        }

        static GameObject Transition(string name, bool victory)
        {
            var go = Prefab(name);
            go.AddComponent<NetworkedObject>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            var transition = go.AddComponent<ZoneTransition>();
            transition.IsVictoryTrigger = victory;
            transition.IsLocked = victory; // the way out opens once the last floor's objective is complete
            transition.UpSprite = Renderer(go);
            transition.DownSprite = transition.LockSprite = transition.NotifierSprite = transition.UpSprite;
            return go;
        }
    }
}
