/*
 * Moves a projectile each frame and resolves what it touches. Update ages the bullet against Life
 * and advances it either along its heading at Speed or by a stored velocity, both shaped by
 * VelocityCurve over normalised age. It then applies optional scaling, spin and sort order. A move
 * onto a wall tile kills the bullet. Trigger contacts pick the first matching HitTagSettings, then
 * bounce or deal damage and status, with optional once-per-target tracking and a hit cap. Death
 * can instantiate ToSpawn entries, and any spawned Bullet gets the owner, modifier, map layer and
 * level before its own Start runs.
 */
using System.Collections.Generic;
using BetterTags;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class Bullet : MonoBehaviour
    {
        [Header("Not For Direct Use")]
        public int Damage = 1; // Not For Direct Use
        /// <summary>
        /// Scales settings damage through GetDamage and status tick damage, and is copied to
        /// bullets spawned on death.
        /// </summary>
        public float DamageModifier = 1.0f; // Not For Direct Use
        /// <summary>
        /// Multiplies the Radius of any Explosion spawned on death.
        /// </summary>
        public float ExplosionRadiusModifier = 1.0f; // Not For Direct Use

        [Header("Basic Info")] // The basic info controls how the bullet behaves
        public float Life;
        public float Speed;
        public float Knockback;
        public bool FireThroughEnemies;
        /// <summary>
        /// Zero or less means no cap; otherwise a piercing bullet dies once _hitCount reaches it.
        /// </summary>
        public int MaxHitCount;
        public bool TrackHits; // If true hit's will only be counted once per thing it hits

        [Header("Hit/Damage")] // The Hit/Damage section determines what the bullet actually damages
        public List<HitTagSettings> TagsToHit;

        [Header("Motion/Physics")] // The Motion/Physics section tunes how the bullet moves
        public AnimationCurve VelocityCurve;
        public bool PhysicsObject; // Use force/velocity instead of the basic straight movement of Speed
        public float InitialForce; // The force to use if it is a PhysicsObject. Will use Speed unless this is true
        public bool ShouldScale;
        public AnimationCurve ScaleOverTime;
        public bool ShouldBounce;
        public bool HitOnBounce; // Should the bullet attempt to do a hit if it hits something but should bounce
        public float BounceFriction; // The percentage of force left in the axis bounced on every bounce. Do not set above 1

        [Header("Orientation")] // The Orientation section controls rotation direction, axes, and rates
        public bool RandomInitialRotation;
        public bool ShouldRotate;
        public bool OrientUp;
        public bool OrientToForward;
        public float RotationDegreesPerSecond;

        [Header("Status Effects")]
        public bool AppliesStatus;
        public StatusEffect ToApply;

        [Header("Death Spawns")] // The Death Spawns are things spawned when the bullet dies
        public List<BulletSpawnInfo> ToSpawn;

        [Header("Assets")]
        public Sprite[] BulletLevels;
        public string BounceSFX;
        public string ParticleTrail;

        [Header("References")]
        public SpriteRenderer Renderer;
        public GameObject ShotBy;

        /// <summary>
        /// Spin angle in degrees, kept within 0..360 by UpdateRotation.
        /// </summary>
        private float _currentRotation;
        private float _duration;
        private int _hitCount;
        /// <summary>
        /// Set from InitialForce in Start and scaled by BounceFriction on each bounce alongside
        /// _velocity.
        /// </summary>
        private Vector3 _initialVelocity;
        private Mapgen.Common.Map _map;
        /// <summary>
        /// Map layer index used for wall checks, sort order and spawned children.
        /// </summary>
        private int _mapLayer;
        private int _bulletLevel;
        /// <summary>
        /// Targets already hit, consulted only when TrackHits is on; created in Start.
        /// </summary>
        private List<IDestroyable> _previouslyHit;
        /// <summary>
        /// Stays zero for bullets that are not PhysicsObject, and DoBounce relies on that to tell
        /// the two movement modes apart.
        /// </summary>
        private Vector3 _velocity;

        /// <summary>
        /// The cast truncates toward zero, so base 3 with modifier 1.5 gives 4.5, returned as 4.
        /// </summary>
        public int GetDamage(int baseDamage)
        {
            return (int)(baseDamage * DamageModifier);
        }

        public void SetDamageModifier(float val)
        {
            DamageModifier = val;
        }

        /// <summary>
        /// lvl must be a valid index into BulletLevels. The sprite is swapped immediately, and the
        /// level is passed on to spawned bullets.
        /// </summary>
        public void SetBulletLevel(int lvl)
        {
            _bulletLevel = lvl;
            Renderer.sprite = BulletLevels[lvl];
        }

        private void Start()
        {
            _duration = 0;
            _hitCount = 0;

            // A bullet created inside a wall is destroyed before any other setup and without its
            // death spawns, so _previouslyHit is never created for it.
            if (InWalls())
            {
                Die(false);
                return;
            }

            if (PhysicsObject)
            {
                // Physics bullets launch along their facing at InitialForce; straight bullets
                // leave _velocity at zero.
                _velocity = transform.right*InitialForce;
                _initialVelocity = _velocity;
            }

            _previouslyHit = new List<IDestroyable>();

            if (ShouldScale)
            {
                var scale = ScaleOverTime.Evaluate(0);
                transform.localScale = new Vector3(scale, scale, scale);
            }

            if (ShouldRotate)
            {
                // The random starting spin only matters when ShouldRotate is set.
                _currentRotation = RandomInitialRotation ? Random.Range(0.0f, 360.0f) : 0.0f;

                Renderer.transform.localRotation = Quaternion.Euler(0, 0, _currentRotation);
            }

            // The trail is a child so it follows the bullet, and it copies the bullet's layer. A
            // name with no catalog entry just means no trail.
            if (!string.IsNullOrEmpty(ParticleTrail))
            {
                var particleData = Catalog<ParticleData>.GetEntryByName(ParticleTrail);
                if (particleData != null)
                {
                    var particlesObj = new GameObject("trail");
                    particlesObj.transform.parent = transform;
                    particlesObj.transform.localPosition = Vector3.zero;
                    particlesObj.transform.localScale = Vector3.one;
                    var particles = particlesObj.AddComponent<DataDrivenParticleEffect>();
                    particles.Data = particleData;
                    particles.Play();
                    particlesObj.layer = gameObject.layer;
                }
            }
        }

        /// <summary>
        /// Looks up the map object tagged for this bullet's layer and reports whether the topmost
        /// tile under the floored position is a wall. For example, (2.7, -0.3) checks tile (2, -1).
        /// </summary>
        private bool InWalls()
        {
            //Find the level of the bullet
            var mapTag = Zone.ToTag(_mapLayer);
            var mapObj = TagSystem.GameObjectForTag(mapTag);
            var mapObject = mapObj.GetComponent<MapObject>();

            var pos = transform.position;
            var x = Mathf.FloorToInt(pos.x);
            var y = Mathf.FloorToInt(pos.y);
            var tile = mapObject.Map.GetTopmostTile(x, y);

            if (tile == Mapgen.Common.TileType.Wall)
            {
                return true;
            }
            return false;
        }

        // Update is called once per frame
        private void Update()
        {
            // Age is checked before moving, so the bullet is removed on the first frame whose
            // starting age exceeds Life. Destroy in Die takes effect at the end of the frame,
            // which is why the method returns here.
            if (_duration > Life)
            {
                Die();
                return;
            }

            UpdatePosition();
            UpdateScale();
            UpdateRotation();

            // Sort order follows the y position through Actor.CalculateSortOrder and is written
            // only when it changes.
            if (Renderer != null)
            {
                if (_map == null)
                {
                    GetMap();
                }
                var order = Actor.CalculateSortOrder(_map, transform.position.y);
                if (order != Renderer.sortingOrder)
                {
                    Renderer.sortingOrder = order;
                }
            }

            // Age advances after this frame's work, so the first frame samples the curves at 0.
            _duration += UnityEngine.Time.deltaTime;
        }

        /// <summary>
        /// Computes the next position, then samples the topmost tile there. The (int) casts
        /// truncate toward zero, so 3.9 becomes 3.
        /// </summary>
        private void UpdatePosition()
        {
            if (_map == null)
            {
                GetMap();
            }

            Vector3 newPos;
            var oldPos = transform.position;
            var time = Mathf.Clamp01(_duration/Life);

            if (PhysicsObject)
            {
                newPos = transform.position + (_velocity*Time.deltaTime*VelocityCurve.Evaluate(time));
            }
            else
            {
                newPos = transform.position + transform.right*Time.deltaTime*Speed*VelocityCurve.Evaluate(time);
            }

            var x = (int) newPos.x;
            var y = (int) newPos.y;
            var newTile = _map.GetTopmostTile(x, y);

            // The bullet is not moved into the wall, so anything spawned on death appears at its
            // last open position. Spawns are skipped when the previous tile was already a wall.
            if (newTile == Mapgen.Common.TileType.Wall)
            {
                var oldX = (int) oldPos.x;
                var oldY = (int) oldPos.y;
                var oldTile = _map.GetTopmostTile(oldX, oldY);

                Die(oldTile != Mapgen.Common.TileType.Wall);
            }
            else
            {
                transform.position = newPos;
            }
        }

        private void UpdateScale()
        {
            if (!ShouldScale)
                return;
            // Age is clamped so the curve is never sampled past 1, even after Life is exceeded.
            var time = _duration/Life;
            time = Mathf.Clamp(time, 0.0f, 1.0f);

            var scale = ScaleOverTime.Evaluate(time);
            transform.localScale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// OrientUp wins and holds the sprite at world identity rotation whatever the bullet's
        /// heading. OrientToForward or a disabled spin leaves the sprite as it is. Otherwise the
        /// spin advances by degrees per second and wraps, so 350 + 20 gives 10.
        /// </summary>
        private void UpdateRotation()
        {
            if (OrientUp)
            {
                Renderer.transform.rotation = Quaternion.identity;
                return;
            }

            if (OrientToForward || !ShouldRotate)
                return;

            _currentRotation += RotationDegreesPerSecond*Time.deltaTime;
            _currentRotation = Mathf.Repeat(_currentRotation, 360.0f);

            Renderer.transform.localRotation = Quaternion.Euler(0, 0, _currentRotation);
        }

        /// <summary>
        /// Resolves the map through the object tagged zone. It is called lazily when _map is still
        /// null at move or sort time.
        /// </summary>
        private void GetMap()
        {
            var zoneObj = TagSystem.GameObjectForTag("zone");
            var zone = zoneObj.GetComponent<ZoneObject>();
            _map = zone.GetMapForLayer(_mapLayer);
        }

        /// <summary>
        /// Stores the layer and fetches its map at once. SpawnElement calls this on child bullets
        /// before their Start.
        /// </summary>
        public void SetMapLayer(int layer)
        {
            _mapLayer = layer;
            GetMap();
        }

        /// <summary>
        /// Passing false skips the ToSpawn list, as happens for a bullet born in a wall or already
        /// inside one.
        /// </summary>
        public void Die(bool shouldSpawn = true)
        {
            if (shouldSpawn)
            {
                SpawnElements();
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Each entry decides for itself through ShouldSpawn, which applies the server-only gate.
        /// </summary>
        private void SpawnElements()
        {
            if (ToSpawn == null || ToSpawn.Count == 0)
                return;

            for (var i = 0; i < ToSpawn.Count; i++)
            {
                var spawnInfo = ToSpawn[i];
                if (spawnInfo.ShouldSpawn())
                {
                    SpawnElement(spawnInfo);
                }
            }
        }

        /// <summary>
        /// Writes the parent name only into entries flagged SetParent; the others keep their value.
        /// </summary>
        public void SetParentForSpawns(string parent)
        {
            if (ToSpawn == null) return;
            for (var i = 0; i < ToSpawn.Count; i++)
            {
                if (!ToSpawn[i].SetParent) continue;
                ToSpawn[i].SpawnParent = parent;
            }
        }

        private void SpawnElement(BulletSpawnInfo element)
        {
            GameObject spawnedElement;
            Quaternion angle;

            // FixedAngle adds the entry's offset to the bullet's heading, so heading 30 with
            // FixedAngle 90 gives 120. InheritRotation copies the sprite's world rotation, spin
            // included. Any other type spawns unrotated.
            switch (element.AngleType)
            {
                case SpawnAngleType.FixedAngle:
                    angle = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z + element.FixedAngle);
                    break;
                case SpawnAngleType.InheritRotation:
                    angle = Renderer.transform.rotation;
                    break;
                default:
                    angle = Quaternion.identity;
                    break;
            }

            // Server-only entries in a networked game go through NetworkManager.Instantiate, with
            // layer and parent set through the MonocleBehavior Call methods. The owner is notified
            // whether or not such a component exists.
            if (NetworkManager.IsNetworkedGame && element.ServerOnly)
            {
                spawnedElement = NetworkManager.Instantiate(element.ToSpawn, transform.position, angle, Vector3.one);

                var mono = spawnedElement.GetComponent<MonocleBehavior>();
                if (mono != null)
                {
                    mono.CallSetLayerRecursively(_mapLayer);
                    if (element.SetParent)
                    {
                        mono.CallSetParent(element.SpawnParent);
                    }
                }
                if (ShotBy != null && element.NotifyOwner)
                {
                    ShotBy.SendMessage("OnSpawnedElement", spawnedElement, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                // Locally spawned objects get their layer set directly, and here the owner is
                // notified only when the spawned object has a MonocleBehavior.
                spawnedElement = Instantiate(element.ToSpawn, transform.position, angle);
                spawnedElement.SetLayer(_mapLayer, true);
                var mono = spawnedElement.GetComponent<MonocleBehavior>();
                if (mono != null)
                {
                    if (element.SetParent)
                    {
                        mono.CallSetParent(element.SpawnParent);
                    }

                    if (ShotBy != null && element.NotifyOwner)
                    {
                        ShotBy.SendMessage("OnSpawnedElement", spawnedElement, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            // Explosions inherit the shooter's Actor, which is null if ShotBy is missing or has
            // none, and have their radius scaled by ExplosionRadiusModifier.
            var explosion = spawnedElement.GetComponent<Explosion>();
            if (explosion != null)
            {
                var owner = ShotBy != null ? ShotBy.GetComponent<Actor>() : null;
                explosion.ShotBy = owner;
                explosion.Radius *= ExplosionRadiusModifier;
            }

            // Child bullets inherit shooter, modifier, layer and level. The level must also be a
            // valid index into the child's BulletLevels.
            var bullet = spawnedElement.GetComponent<Bullet>();
            if (bullet != null)
            {
                bullet.ShotBy = ShotBy;
                bullet.SetDamageModifier(DamageModifier);
                bullet.SetMapLayer(_mapLayer);
                bullet.SetBulletLevel(_bulletLevel);
            }
        }

        /// <summary>
        /// Straight-moving bullets have zero _velocity, so a velocity built from facing and Speed
        /// stands in for the ray and the step back.
        /// </summary>
        public void DoBounce(Collider c)
        {
            var velocity = _velocity;
            if (velocity == Vector3.zero)
            {
                velocity = transform.right*Speed;
            }

            // The ray starts one frame's travel behind the bullet and is cast only against the
            // touched collider. If it misses, the bullet is left unchanged.
            var raycast = new Ray(transform.position - velocity*Time.deltaTime, velocity.normalized);
            RaycastHit hit;
            var overlaps = c.Raycast(raycast, out hit, float.MaxValue);

            if (!overlaps)
            {
                return;
            }

            var results = Vector3.Reflect(raycast.direction, hit.normal);
            results = results.normalized;

            // Stepping back one frame takes the bullet out of the collider before it continues.
            transform.position = transform.position - velocity*Time.deltaTime;

            // Only physics bullets lose speed: each bounce keeps BounceFriction of the magnitude
            // in the reflected direction, so 10 with 0.5 becomes 5. Straight bullets move along
            // transform.right, so their new direction takes effect only through the rotation set
            // below.
            if (_velocity != Vector3.zero)
            {
                _initialVelocity = results*_initialVelocity.magnitude*BounceFriction;
                _velocity = results*_velocity.magnitude*BounceFriction;
            }

            if (OrientToForward || OrientUp)
            {
                // Heading in degrees from the reflected direction; (0, 1) gives 90.
                var angle = Mathf.Atan2(results.y, results.x)*180/Mathf.PI;
                transform.rotation = Quaternion.Euler(0, 0, angle);
            }

            if (!string.IsNullOrEmpty(BounceSFX))
            {
                var sfx = Catalog<Auditory.SoundEffect>.GetEntryByName(BounceSFX);
                // Played through an AudioSource on the bullet itself.
                sfx.Play(GetComponent<AudioSource>());
            }
        }

        /// <summary>
        /// Uses the matched tag's ShouldBounce setting. On a bounce it returns true so
        /// OnTriggerEnter skips the normal hit, and HitOnBounce adds a hit anyway.
        /// </summary>
        private bool BounceIfNecessary(HitTagSettings settings, Collider c)
        {
            if (settings.ShouldBounce)
            {
                DoBounce(c);

                if (HitOnBounce)
                {
                    var dest = c.GetComponent<IDestroyable>();
                    DoHit(settings, dest);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// With TrackHits on, the first contact with a target is recorded and later contacts with
        /// it return false. Without it, every contact counts.
        /// </summary>
        private bool NewlyTrackedHit(IDestroyable dest)
        {
            if (TrackHits)
            {
                if (_previouslyHit.Contains(dest))
                {
                    return false;
                }

                _previouslyHit.Add(dest);
                return true;
            }
            return true;
        }

        /// <summary>
        /// A contact is ignored unless a tag entry matches and the layer check passes. Bouncing
        /// takes priority over hitting.
        /// </summary>
        private void OnTriggerEnter(Collider c)
        {
            var tagSettings = GetTagInfo(c);
            if (tagSettings == null || !LayerMatch(c))
            {
                return;
            }

            if (BounceIfNecessary(tagSettings, c))
            {
                return;
            }

            var dest = c.GetComponent<IDestroyable>();
            if (NewlyTrackedHit(dest) || !TrackHits)
            {
                DoHit(tagSettings, dest);
            }
        }

        /// <summary>
        /// Without a shooter every layer matches. Otherwise the target must be on the shooter's
        /// layer or five above it, so owner layer 8 accepts 8 and 13.
        /// </summary>
        private bool LayerMatch(Collider c)
        {
            if (ShotBy == null)
                return true;
            
            var ownerLayer = ShotBy.layer;
            var targetLayer = c.gameObject.layer;
            return (ownerLayer == targetLayer) || (ownerLayer + 5 == targetLayer);
        }

        /// <summary>
        /// Targets without IDestroyable are ignored and not counted, and the count rises before any
        /// damage. With a status effect, damage is dealt only when positive, and ApplyStatus may
        /// then end the bullet. Without one, the bullet itself is passed to the target's
        /// TakeRangedHit with the scaled damage.
        /// </summary>
        private void DoHit(HitTagSettings settings, IDestroyable dest)
        {
            if (dest == null)
            {
                return;
            }
            _hitCount++;

            var damage = GetDamage(settings.Damage);
            
            if (AppliesStatus)
            {
                if (damage > 0)
                {
                    dest.TakeRangedHit(this, damage);
                }

                ApplyStatus(dest);
            }
            else
            {
                dest.TakeRangedHit(this, damage);
            }
        }

        /// <summary>
        /// For actors, the changes below go to the object returned by ToApply.Clone. Tick damage is
        /// scaled and truncated, so 5 × 1.5 = 7.5 becomes 7, and the shooter's Actor is set as
        /// attacker. Without a ShotBy, the status is skipped and death is not checked. Non-actor
        /// targets take one direct hit of the unscaled DamagePerTick plus Knockback.
        /// </summary>
        private void ApplyStatus(IDestroyable dest)
        {
            var actor = dest.GetComponent<Actor>();
            if (actor != null)
            {
                if (ShotBy == null)
                {
                    return;
                }
                var effect = ToApply.Clone();
                effect.DamagePerTick = (int)(effect.DamagePerTick * DamageModifier);
                effect.Attacker = ShotBy.GetComponent<Actor>();

                actor.AddStatusEffect(effect);
                DieIfNeeded(false);
            }
            else
            {
                var hit = new HitData(gameObject, transform.position, ToApply.DamagePerTick, Knockback);
                dest.TakeDamage(hit);
                DieIfNeeded(false);
            }
        }

        /// <summary>
        /// Dies when forced, when not piercing, or when the hit cap is reached; with MaxHitCount 3,
        /// a piercing bullet dies on its third hit.
        /// </summary>
        public void DieIfNeeded(bool forceDeath = false)
        {
            if (forceDeath || !FireThroughEnemies || HitMaxEnemies())
            {
                Die();
            }
        }

        private bool HitMaxEnemies()
        {
            return MaxHitCount > 0 && _hitCount >= MaxHitCount;
        }

        /// <summary>
        /// An empty tag array matches any collider; otherwise one shared tag is enough.
        /// </summary>
        private bool TagMatch(string[] tags, Collider c)
        {
            if (tags.Length == 0)
            {
                return true;
            }

            var obj = c.gameObject;
            for (var i = 0; i < tags.Length; i++)
            {
                if (obj.HasTag(tags[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first matching entry in list order wins. A null or empty list, or no match, returns
        /// null and the contact is ignored.
        /// </summary>
        public HitTagSettings GetTagInfo(Collider c)
        {
            if (TagsToHit == null || TagsToHit.Count == 0)
            {
                return null;
            }

            var obj = c.gameObject;
            for (var i = 0; i < TagsToHit.Count; i++)
            {
                var item = TagsToHit[i];
                if (obj.HasTag(item.Tag))
                {
                    return item;
                }
            }

            return null;
        }
    }
}
