using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using Alsatix.Networking;
using Auditory;
using UnityEngine;

namespace Monocles.Example
{
    // The prefabs of the enemies coded each in a class of their own and of the Skull Boss (with its orbs, laser and
    // explosion), as Unity loads them: the project's components with the fields the scripts read, blank placeholder art,
    // and the base mod's animations where a script waits for a frame message. Each is listed in the EnemyList by name.
    public static class Enemies
    {
        public static GameObject Boss;

        const string Sound = "base-ui-select";

        static GameObject _bullet, _remains;

        public static void Create(EnemyList list)
        {
            _bullet = NetworkManager.FindPrefab("Enemy Bullet");
            _remains = NetworkManager.FindPrefab("Enemy Remains");
            var jr = Enemy<SpeyeballJr>("speyeball_jr", 5).gameObject;
            var skullclops = Skullclops();
            var orb = Enemy<SkullBossOrb>("skull_boss_orb", 5);
            orb.MeleeDamage = 1;
            orb.KnockbackTime = 0.3f;
            Boss = CreateSkullBoss(skullclops, orb.gameObject);
            list.Prefabs.AddRange(new[]
            {
                BladeMummy(), BombDemon(), CrabbyBastard(), Ghost(), Mummybat(),
                Enemy<PlaceholderEnemy>("placeholder_enemy", 10).gameObject, SandPharaoh(), Scorpeyeon(), skullclops, SlimeBeast(),
                Snaknubis(), Speyeball(jr), jr, VaseHermit(), orb.gameObject, Boss
            });
        }

        // An enemy of type T: tagged, networked, a solid body, hit points, blank art and its animations: "idle" and "run"
        // loops, then one set for each name given: "name" a one-shot, "name=animation" the base mod's animation of that name.
        static T Enemy<T>(string name, int hp, params string[] animations) where T : Enemy
        {
            var enemy = LocalGameData.EnemyBody<T>(name, hp, 2f);
            var go = enemy.gameObject;
            enemy.PlayerScanRate = 0.25f;
            enemy.MeleeDamage = 1;
            enemy.AttackTime = 2f;
            enemy.AttackSpeed = 8f;
            enemy.CanKnockback = true;
            enemy.KnockbackDistance = 4f;
            enemy.KnockbackTime = 0.15f;
            enemy.MovementLerpMultiplier = 10f;
            var animator = go.GetComponent<ActorAnimator>() ?? go.AddComponent<ActorAnimator>();
            animator.Actor = enemy;
            animator.EventHandler = go;
            animator.AnimInfo = new List<AnimationSetInfo>();
            foreach (var set in new[] { "idle=enemy-loop", "run=enemy-loop" }.Concat(animations))
            {
                var parts = set.Split('=');
                var anim = "base-" + (parts.Length == 2 ? parts[1] : "enemy-once");
                animator.AnimInfo.Add(new AnimationSetInfo { Name = parts[0], ForwardAnimName = anim, BackwardAnimName = anim });
            }
            return enemy;
        }

        static Transform Point(GameObject parent, string name, float x, float y)
        {
            var t = LocalGameData.Child(parent, name).transform;
            t.localPosition = new Vector3(x, y, 0f);
            return t;
        }

        // A looping sound on a child of its own.
        static SoundEffectPlayer Loop(GameObject parent, string name)
        {
            var go = LocalGameData.Child(parent, name);
            go.AddComponent<AudioSource>();
            var player = go.AddComponent<SoundEffectPlayer>();
            player.SFXName = Sound;
            return player;
        }

        // The afterimages shown while an actor dashes.
        static ActorTrailEffect Trail(Actor actor)
        {
            var trail = LocalGameData.Child(actor.gameObject, "trail").AddComponent<ActorTrailEffect>();
            trail.Parent = actor;
            var sprite = LocalGameData.Child(trail.gameObject, "afterimage").AddComponent<ActorTrailSprite>();
            sprite.Renderer = LocalGameData.Renderer(sprite.gameObject);
            sprite.AlphaCurve = sprite.ColorCurve = sprite.FlashCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            sprite.TintColor = Color.white;
            trail.Sprites = new List<ActorTrailSprite> { sprite };
            return trail;
        }

        static ParticleSystem Particles(GameObject parent, string name)
        {
            return LocalGameData.Child(parent, name).AddComponent<ParticleSystem>();
        }

        // A blast that hurts the players around it (what a bomb demon or a bomber leaves when it dies).
        internal static Explosion Explosion(string name, int damage, float knockback)
        {
            var go = LocalGameData.Prefab(name);
            LocalGameData.Renderer(go);
            var explosion = go.AddComponent<Explosion>();
            explosion.ExplosionDamage = damage;
            explosion.Radius = 1.5f;
            explosion.KnockbackForce = knockback;
            explosion.FilterTags = new[] { "player" };
            return explosion;
        }

        static GameObject BombDemon()
        {
            var demon = Enemy<BombDemon>("bomb_demon", 5);
            demon.ExplosionPrefab = Explosion("Bomb Explosion", 2, 4f).gameObject;
            return demon.gameObject;
        }

        static GameObject BladeMummy()
        {
            var mummy = Enemy<BladeMummy>("blade_mummy", 10, "attack=blade_mummy-attack");
            mummy.AttackDamage = 1;
            mummy.AttackDuration = 0.5f;
            mummy.AttackKnockback = 2f;
            mummy.AttackSFX = Sound;
            mummy.TrailEffect = Trail(mummy);
            var blade = LocalGameData.Child(mummy.gameObject, "blade");
            var reach = blade.AddComponent<SphereCollider>();
            reach.radius = 0.7f;
            reach.isTrigger = true;
            blade.AddComponent<PhysicalWeaponTrigger>().Parent = mummy;
            return mummy.gameObject;
        }

        static GameObject CrabbyBastard()
        {
            var crab = Enemy<CrabbyBastard>("crabby_bastard", 60, "left-claw-intro", "left-claw-outro", "right-claw-intro", "right-claw-outro",
                "fire-intro", "fire-loop=enemy-loop", "fire-outro");
            crab.AttackSettings = new List<CrabbyAttackSettings>
            {
                new CrabbyAttackSettings
                {
                    HealthRange = new Vector2(0f, 1f), AttackTime = 2f,
                    Attacks = new[] { AttackTypes.ClawAttack, AttackTypes.WaveAttack, AttackTypes.SprayAttack, AttackTypes.RadialAttack }
                        .Select(a => new AttackTypeInfo { Attack = a, Chance = 1 }).ToList()
                }
            };
            crab.BulletAttacks = new List<BulletAttack>
            {
                new BulletAttack { Type = BulletAttack.AttackType.Waves, NumBulletWaves = 3, TimeBetweenWaves = 0.3f,
                    WaveInfo = new List<BulletWaveInfo> { new BulletWaveInfo { Angles = new List<float> { 240f, 270f, 300f } } } },
                new BulletAttack { Type = BulletAttack.AttackType.Spray, SprayFireTime = 1f, SprayFireRate = 0.1f, MinSprayAngle = 200f, MaxSprayAngle = 340f },
                new BulletAttack { Type = BulletAttack.AttackType.Radial, NumRadials = 2, TimeBetweenRadials = 0.3f, BulletsPerRadial = 8 }
            };
            crab.BossMusic = AudioClip.Create("boss_music", 44100, 1, 44100, false);
            crab.BulletPrefab = crab.LeftClawPrefab = crab.RightClawPrefab = _bullet;
            crab.BulletSpawnTransform = Point(crab.gameObject, "mouth", 0f, 0f);
            crab.LeftClawFirePoint = Point(crab.gameObject, "left claw", -0.3f, 0f);
            crab.RightClawFirePoint = Point(crab.gameObject, "right claw", 0.3f, 0f);
            crab.ColliderSetDash = crab.ColliderSetStandard = new GameObject[0];
            crab.DashSpeed = 8f;
            crab.DashTime = 0.5f;
            crab.DashTrail = Trail(crab);
            crab.MainSFXSource = crab.GetComponent<AudioSource>();
            crab.WalkSound = Loop(crab.gameObject, "walk sound");
            crab.BulletFireSFX = crab.ClawFireSFX = crab.DashSFX = crab.ScreechSFX = Sound;
            crab.Speed = 0.5f;
            return crab.gameObject;
        }

        static GameObject Ghost()
        {
            var ghost = Enemy<Ghost>("ghost", 10, "teleport-out=ghost-teleport-out", "teleport-in=ghost-teleport-in");
            ghost.MinRange = 2f;
            ghost.MaxRange = 3f;
            ghost.TimeBetweenTeleports = 3f;
            return ghost.gameObject;
        }

        static GameObject Mummybat()
        {
            var bat = Enemy<Mummybat>("mummybat", 10, "attack");
            bat.AttackDuration = 0.4f;
            bat.FlapSound = Loop(bat.gameObject, "flap sound");
            bat.TrailEffect = Trail(bat);
            return bat.gameObject;
        }

        static GameObject SandPharaoh()
        {
            var pharaoh = Enemy<SandPharaoh>("sand_pharaoh", 20, "attack=sand_pharaoh-attack");
            pharaoh.AttacksPerSequence = 2;
            pharaoh.AttackTime = 3f;
            pharaoh.Hands = new[] { Point(pharaoh.gameObject, "left hand", -0.5f, 0f), Point(pharaoh.gameObject, "right hand", 0.5f, 0f) };
            pharaoh.HandParticles = new[] { Particles(pharaoh.gameObject, "left dust"), Particles(pharaoh.gameObject, "right dust") };
            pharaoh.WalkParticles = Particles(pharaoh.gameObject, "walk dust");
            pharaoh.SpawnsPerHand = 6;
            pharaoh.WavePrefab = _bullet;
            pharaoh.SlamSFX = pharaoh.WaveSFX = Sound;
            return pharaoh.gameObject;
        }

        static GameObject Scorpeyeon()
        {
            var scorp = Enemy<Scorpeyeon>("scorpeyeon", 10, "attack=scorpeyeon-attack");
            scorp.AttackDuration = 1f;
            scorp.FleeRange = 3f;
            scorp.FleeSpeed = 3f;
            scorp.MoveSound = Loop(scorp.gameObject, "move sound");
            scorp.TailSegment = LocalGameData.Child(scorp.gameObject, "tail");
            scorp.TailSegment.SetActive(false);
            var gun = LocalGameData.Child(scorp.gameObject, "gun").AddComponent<EnemyGun>();
            gun.gameObject.AddComponent<AudioSource>();
            gun.Owner = scorp;
            gun.Bullet = _bullet;
            gun.BulletAngles = new[] { 0f };
            gun.FireRate = 0.2f;
            gun.FireSFX = Sound;
            gun.Type = GunType.Projectile;
            gun.SpawnPoint = Point(gun.gameObject, "spawn point", 0.3f, 0f);
            gun.GunSprite = LocalGameData.Renderer(gun.gameObject);
            scorp.Gun = gun;
            return scorp.gameObject;
        }

        static GameObject Skullclops()
        {
            var skull = Enemy<Skullclops>("skullclops", 10, "attack-windup", "attack=enemy-loop", "attack-winddown");
            skull.AttackDuration = 0.4f;
            skull.DashEffect = Trail(skull);
            return skull.gameObject;
        }

        static GameObject SlimeBeast()
        {
            var slime = Enemy<SlimeBeast>("slime_beast", 15, "shoot=slime_beast-shoot");
            slime.BulletSpawn = Point(slime.gameObject, "mouth", 0f, 0.2f);
            slime.FireSFX = Sound;
            slime.MaxSpawns = 3;
            slime.SlimeBulletPrefab = _bullet;
            return slime.gameObject;
        }

        static GameObject Snaknubis()
        {
            var snake = Enemy<Snaknubis>("snaknubis", 15, "fire=snaknubis-fire");
            snake.BulletPrefab = _bullet;
            snake.BulletSpawn = Point(snake.gameObject, "mouth", 0f, 0f);
            snake.DirectionChangeTime = 1.5f;
            snake.FireCount = 3;
            snake.FireRate = 0.4f;
            snake.FireSFX = Sound;
            return snake.gameObject;
        }

        static GameObject Speyeball(GameObject jr)
        {
            var eye = Enemy<Speyeball>("speyeball", 10, "shoot=speyeball-shoot");
            eye.JrPrefab = jr;
            eye.WebPrefab = _bullet;
            eye.WebSpawn = Point(eye.gameObject, "spinneret", 0f, 0.2f);
            eye.WebFireSFX = Sound;
            return eye.gameObject;
        }

        static GameObject VaseHermit()
        {
            var hermit = Enemy<VaseHermit>("vase_hermit", 10, "show=vase_hermit-show", "hide=vase_hermit-hide");
            hermit.Destroyable = hermit.GetComponent<Destroyable>();
            hermit.FleeRange = 3f;
            hermit.FleeSpeed = 4f;
            hermit.MaxFleeTime = 1.5f;
            return hermit.gameObject;
        }

        // The boss: it waits for a player, then floats after them between its attacks (a sweeping laser, orbs that
        // chase the players, a spinning shield of skullclops); it bursts in explosions when it dies.
        static GameObject CreateSkullBoss(GameObject skullclops, GameObject orb)
        {
            var boss = Enemy<SkullBoss>("skull_boss", 100, "laser=enemy-loop");
            boss.GetComponent<SphereCollider>().radius = 0.8f;
            boss.CanKnockback = false;
            boss.ViewRange = 15f;
            boss.BossMusic = AudioClip.Create("skull_boss_music", 44100, 1, 44100, false);
            boss.LaughSFX = Sound;
            boss.OrbPrefab = orb;
            boss.SkullclopsPrefab = skullclops;
            boss.SkullShieldRotationRate = 90f;
            boss.Settings = new List<BossStageSettings>
            {
                new BossStageSettings
                {
                    Name = "only", HealthPercRange = new Vector2(0f, 1f), IdleTime = 2f, LaserRotationRate = 120f, OrbSpawnCount = 2,
                    SkullShieldCount = 4, SkullShieldSpinTime = 2f, Speed = 1.5f,
                    AttackOdds = new[] { SkullBoss.BossState.ShootingLaser, SkullBoss.BossState.ShootingOrbs, SkullBoss.BossState.SpinningShield }
                        .Select(s => new BossAttackChance { AttackState = s, Chance = 1 }).ToList()
                }
            };
            boss.ShieldRoot = LocalGameData.Child(boss.gameObject, "shield root", "shield_root");
            boss.TrailEffect = Trail(boss);
            boss.Laser = Laser(boss);
            var explosion = LocalGameData.Prefab("Boss Explosion").AddComponent<BossExplosion>();
            explosion.DelayBetweenExplosions = 0.1f;
            explosion.ExplosionRadius = 2f;
            explosion.TotalExplosionTime = 1f;
            explosion.LargeExplosionPrefab = explosion.SmallExplosionPrefab = _remains;
            boss.ExplosionPrefab = explosion.gameObject;
            return boss.gameObject;
        }

        // The boss's laser: a start cap at the boss, the beam (whose trigger hurts the players it touches) and an end cap.
        static BossLaser Laser(SkullBoss boss)
        {
            var laser = LocalGameData.Child(boss.gameObject, "laser").AddComponent<BossLaser>();
            laser.gameObject.AddComponent<AudioSource>();
            laser.Parent = boss;
            laser.LaserDamage = 1;
            laser.LaserSFX = Sound;
            laser.Animators = new List<SpriteAnimator>();
            laser.LaserParticles = Particles(laser.gameObject, "particles");
            laser.Startcap = LocalGameData.Renderer(LocalGameData.Child(laser.gameObject, "start cap"));
            var beam = LocalGameData.Child(laser.gameObject, "beam");
            beam.transform.localPosition = new Vector3(0.8f, 0f, 0f);
            laser.Laser = LocalGameData.Renderer(beam);
            var reach = beam.AddComponent<BoxCollider>();
            reach.size = new Vector3(1.75f, 0.5f, 1f);
            reach.center = new Vector3(0.875f, 0f, 0f);
            reach.isTrigger = true;
            var trigger = beam.AddComponent<BossLaserTrigger>();
            trigger.Laser = laser;
            trigger.TickTime = 0.5f;
            laser.EndcapTransform = Point(beam, "end", 1.75f, 0f);
            laser.Endcap = LocalGameData.Renderer(LocalGameData.Child(laser.gameObject, "end cap"));
            foreach (var part in new[] { laser.Startcap, laser.Laser, laser.Endcap })
            {
                part.gameObject.SetActive(false);
            }
            return laser;
        }

        // What the players see of the enemies on their floor, printed after each frame (View): each kind of enemy the first
        // time it spawns, moves, changes state, plays an animation, fires, hits a player or dies there; the boss's health bar
        // and whether the floor's ways out are open.
        static readonly Dictionary<Enemy, (string Kind, Vector3 From)> _seen = new Dictionary<Enemy, (string, Vector3)>();
        static readonly HashSet<string> _told = new HashSet<string>();
        static readonly HashSet<Bullet> _bullets = new HashSet<Bullet>();
        static readonly Dictionary<string, string> _shown = new Dictionary<string, string>(), _hp = new Dictionary<string, string>();
        static int _layer = -1;

        public static void Show()
        {
            var players = Object.FindObjectsOfType<Player>().OrderBy(p => p.GetPlayerNumber()).ToList();
            int layer = players.Count == 0 ? -1 : players[0].gameObject.layer;
            if (layer != _layer)
            {
                _layer = layer;
                _seen.Clear();
                _told.Clear();
                _shown.Clear();
            }
            if (layer < 0)
            {
                return;
            }
            foreach (var enemy in Object.FindObjectsOfType<Enemy>().Where(e => e.gameObject.layer == layer))
            {
                if (!_seen.TryGetValue(enemy, out var seen))
                {
                    _seen[enemy] = seen = (enemy.name.Replace("(Clone)", ""), enemy.transform.position);
                    Tell(seen.Kind, "spawns");
                }
                if (Vector3.Distance(seen.From, enemy.transform.position) > 0.5f)
                {
                    Tell(seen.Kind, "moves");
                }
                if (enemy.CurrentState != ActorState.Idle && enemy.CurrentState != ActorState.Unset)
                {
                    Tell(seen.Kind, enemy.CurrentState.ToString().ToLower());
                }
                var animator = enemy.GetComponent<ActorAnimator>();
                if (animator.ActiveAnimationSet != null && animator.IsPlaying && animator.GetActiveAnimationName() != "idle" && animator.GetActiveAnimationName() != "run")
                {
                    Tell(seen.Kind, "plays " + animator.GetActiveAnimationName());
                }
            }
            foreach (var bullet in Object.FindObjectsOfType<Bullet>())
            {
                if (_bullets.Add(bullet) && (bullet.ShotBy == null || bullet.ShotBy.GetComponent<Player>() == null))
                {
                    Tell(Nearest(bullet.transform.position, 2f), "fires");
                }
            }
            _bullets.RemoveWhere(b => b == null);
            View.Forget(_seen, (gone, seen) => Tell(seen.Kind, "dies"));
            foreach (var player in players)
            {
                string name = "P" + (player.GetPlayerNumber() + 1), hp = player.GetDestroyable().CurrentHP.ToString();
                if (_hp.TryGetValue(name, out var old) && int.Parse(old) > int.Parse(hp))
                {
                    Tell(Nearest(player.transform.position, 1.5f), "hits " + name);
                }
                _hp[name] = hp;
            }
            var bar = Object.FindObjectOfType<BossHealthBar>();
            if (bar != null && bar.ToTrack != null)
            {
                var health = Mathf.CeilToInt(bar.ToTrack.GetHPPercentage() * 10) * 10 + "%";
                See("boss", health, "boss health: " + health);
            }
            foreach (var way in Object.FindObjectsOfType<ZoneTransition>().Where(t => t.gameObject.layer == layer && (t.IsVictoryTrigger || t.ToLayer == (ZoneLayer)(layer + 1))))
            {
                var what = way.IsVictoryTrigger ? "victory way" : "way down";
                See(what, way.IsLocked.ToString(), what + ": " + (way.IsLocked ? "locked" : "open"));
            }
        }

        static string Nearest(Vector3 at, float range)
        {
            var near = _seen.Keys.Where(e => e != null && Vector3.Distance(e.transform.position, at) <= range)
                .OrderBy(e => Vector3.Distance(e.transform.position, at)).FirstOrDefault();
            return near == null ? null : _seen[near].Kind;
        }

        static void Tell(string kind, string what)
        {
            if (kind != null && _told.Add(kind + " " + what))
            {
                System.Console.WriteLine("enemy " + kind + ": " + what);
            }
        }

        static void See(string key, string value, string line)
        {
            if (!_shown.TryGetValue(key, out var old) || old != value)
            {
                _shown[key] = value;
                System.Console.WriteLine(line);
            }
        }
    }
}
