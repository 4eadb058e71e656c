/*
 * Breakable scenery that keeps its sprites depth-sorted against the map and sheds debris when hit.
 * On death it spawns loot, clears its footprint from the map's prop grid and destroys itself.
 * Awake records each renderer's authored sorting order as an offset and can build occlusion copies
 * of the sprites. Shortly after the prop is enabled, a coroutine sets every renderer to a
 * map-derived order plus its offset. Die runs the loot, prop mask and destroy steps in that order,
 * and OnDestroy then spawns the explosion, particles and distance-scaled camera shake unless
 * ShouldDoDestroy rules it out.
 */
using System.Collections;
using System.Collections.Generic;
using BetterTags;
using Mapgen.Common;
using Alsatix.Monocles;
using Alsatix.Networking;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Alsatix.Monocles {
    public class Prop : MonocleBehavior {
        public string LootTable = "base-lvl0_default";

        public GameObject DeathExplosion;
        public GameObject DeathParticles;

        [Tooltip("The camera shake duration when the prop is destroyed")]
        public float CameraShakeOnDeathTime = 0.1f;

        [Tooltip("The camera shake strength when the prop is destroyed")]
        public float CameraShakeOnDeathStrength = 0.1f;

        [Tooltip("The range at which the camera shake is heard when the prop is destroyed")]
        public float CameraShakeRange = 20;

        public ParticleSystem Debris;
        public bool IsDead;
        public OldLootRank LootRank;
        public Material OcclusionMaterial;
        public SpriteRenderer[] OcclusionRenderers;
        public Renderer[] Renderers;
        public bool SpecialLootHandling;
        public bool UseOcclusionRenderers;

        protected Collider _collider;
        protected Destroyable _destroyable;

        private int _lastSortOrder = -1;
        private int[] _sortOrderOffsets;

        public override void Awake() {
            base.Awake();

            _collider = GetComponent<Collider>();
            _destroyable = GetComponent<Destroyable>();

            // If no renderers are assigned in the inspector, all renderers on this object and its
            // children are collected.
            if (Renderers == null || Renderers.Length == 0) {
                Renderers = GetComponentsInChildren<Renderer>();
            }

            // The authored sorting orders become per-renderer offsets, so later sorting keeps the
            // renderers' relative layering. This array is indexed in parallel with Renderers.
            _sortOrderOffsets = new int[Renderers.Length];
            for (var i = 0; i < Renderers.Length; i++) {
                _sortOrderOffsets[i] = Renderers[i].sortingOrder;
            }

            IsDead = false;

            if (UseOcclusionRenderers) {
                CreateOcclusionRenderers();
            }
        }

        /// <summary>
        /// Each SpriteRenderer gets a child at the same local pose that draws the same sprite with
        /// OcclusionMaterial on the Effects sorting layer. Slots for renderers that aren't sprites
        /// stay null, which PerformSortOrder checks for.
        /// </summary>
        private void CreateOcclusionRenderers() {
            OcclusionRenderers = new SpriteRenderer[Renderers.Length];

            for (int i = 0; i < Renderers.Length; ++i) {
                SpriteRenderer sr = Renderers[i] as SpriteRenderer;
                if (sr == null) {
                    continue;
                }

                var childGo = new GameObject("occlusion " + sr.name);
                childGo.transform.SetParent(sr.transform);
                childGo.transform.localPosition = Vector3.zero;
                childGo.transform.localRotation = Quaternion.identity;
                childGo.transform.localScale = Vector3.one;

                var childSr = childGo.AddComponent<SpriteRenderer>();
                childSr.sprite = sr.sprite;
                childSr.sortingLayerName = "Effects";
                childSr.sortingOrder = sr.sortingOrder;
                childSr.material = OcclusionMaterial;
                OcclusionRenderers[i] = childSr;
            }
        }

        public Destroyable GetDestroyable() {
            return _destroyable;
        }

        private void OnEnable() {
            // This is a total and utter kludge, but its necessary. Getting the map of a prop outside this component is proving
            // extremely challenging because of timing issues with the network objects. Until I can find a more elegant solution,
            // this will do
            StartCoroutine(SetSortOrder());
        }

        /// <summary>
        /// Waits a tenth of a second before sorting, so the map lookup runs after the object has
        /// had time to settle on its layer.
        /// </summary>
        private IEnumerator SetSortOrder() {
            yield return new WaitForSeconds(0.1f);
            PerformSortOrder();
        }

        private void PerformSortOrder() {
            GetMap();
            if (_map != null) {
                // The base order comes from the map and the y position. With a base of 500 and
                // recorded offsets 0 and 2, the two renderers get 500 and 502, and their occlusion
                // copies take the same values.
                int sortOrder = Actor.CalculateSortOrder(_map, transform.position.y);
                // The loop is skipped when the base order hasn't changed since the last pass.
                // _lastSortOrder starts at -1, so the first pass always applies unless the base is
                // -1.
                if (sortOrder == _lastSortOrder) {
                    return;
                }

                for (int i = 0; i < Renderers.Length; i++) {
                    int newOrder = sortOrder + _sortOrderOffsets[i];
                    if (Renderers[i].sortingOrder != newOrder) {
                        Renderers[i].sortingOrder = newOrder;
                    }

                    if (UseOcclusionRenderers && OcclusionRenderers[i] != null) {
                        OcclusionRenderers[i].sortingOrder = newOrder;
                    }
                }

                _lastSortOrder = sortOrder;
            } else {
                GetMap();
            }
        }

        /// <summary>
        /// Only the peer responsible for the object spawns loot, so a networked game rolls it once.
        /// </summary>
        protected void SpawnLoot() {
            if (!NetworkManager.ResponsibleForObject(NetworkObj)) {
                return;
            }

            int count = 0;
            // Any rank not listed here leaves count at 0, so no loot is rolled.
            switch (LootRank) {
                case OldLootRank.Small:
                    count = 1;
                    break;
                case OldLootRank.Medium:
                    count = 3;
                    break;
                case OldLootRank.Large:
                    count = 5;
                    break;
                case OldLootRank.Huge:
                    count = 7;
                    break;
                case OldLootRank.Boss:
                    count = 30;
                    break;
            }

            LootTable table = Catalog<LootTable>.GetEntryByName(LootTable);
            for (int i = 0; i < count; i++) {
                // Each roll spawns under this prop's parent, at its position, with a random value
                // between 1 and 3, so the prop needs a parent.
                table.RollForAndSpawnLoot(transform.parent.gameObject, transform.position, Random.Range(1f, 3f));
            }
        }

        /// <summary>
        /// The explosion and shake run here rather than in Die, so they also play when the object
        /// is destroyed some other way, but not during level loads or after quitting starts.
        /// </summary>
        private void OnDestroy() {
            if (ShouldDoDestroy()) {
                CreateExplosion();
            }
        }

        /// <summary>
        /// OnHit and OnFalseHit are private message handlers reached by name. A real hit goes
        /// through CallEmitDebris and may be broadcast, while a false hit only emits debris
        /// locally.
        /// </summary>
        private void OnHit(HitData hd) {
            CallEmitDebris();
        }

        private void OnFalseHit() {
            EmitDebris();
        }

        /// <summary>
        /// On a networked server the emission is sent to all peers. In single-player, and on
        /// networked clients, it runs locally only.
        /// </summary>
        private void CallEmitDebris() {
            if (NetworkManager.IsNetworkedGame && NetworkManager.IsServer) {
                Rpc("EmitDebris", SendOptions.All);
            } else {
                EmitDebris();
            }
        }

        [ServerRpc]
        private void EmitDebris() {
            if (Debris != null) {
                Debris.Emit(10);
            }
        }

        /// <summary>
        /// The IsDead guard makes repeated calls harmless, which matters because PropDestroyer can
        /// send Die on every frame of a collision.
        /// </summary>
        protected void Die() {
            if (IsDead) {
                return;
            }

            IsDead = true;

            if (!SpecialLootHandling) {
                SpawnLoot();
            }

            // Clears this prop's footprint from the map's prop grid, writing 0, before the object
            // goes away.
            UpdatePropMask(0);

            // The responsible peer destroys the object through the network manager. Any other
            // peer, or a single-player game, destroys only its local object.
            if (NetworkManager.IsNetworkedGame && NetworkManager.ResponsibleForObject(NetworkObj)) {
                NetworkManager.Destroy(gameObject);
            } else {
                Destroy(gameObject);
            }
        }

        private void CreateExplosion() {
            GameObject obj;

            // The particles are raised by the collider's half height above the pivot, while the
            // explosion stays at the pivot.
            Bounds bounds = _collider.bounds;
            float yExtent = bounds.extents.y;

            Vector3 pos = transform.position;
            pos.y += yExtent;

            if (DeathExplosion != null) {
                obj = Instantiate(DeathExplosion, transform.position, Quaternion.identity);
                // Passing false keeps children that already sit on a non-default layer, and puts
                // lights on this prop's layer plus five.
                obj.SetLayer(gameObject.layer, false);
            }

            if (DeathParticles != null) {
                obj = Instantiate(DeathParticles, pos, Quaternion.identity);
                obj.SetLayer(gameObject.layer, false);
            }

            DoScreenShake(CameraShakeOnDeathTime, CameraShakeOnDeathStrength);
        }

        /// <summary>
        /// Writes val into every map cell the collider's bounds touch. For example, bounds from
        /// (2.3, 4.7) to (3.1, 5.2) floor to x 2..3 and y 4..5, which is four cells. Does nothing
        /// without a collider or a resolvable map.
        /// </summary>
        public void UpdatePropMask(int val, Map map = null) {
            if (_collider == null) {
                return;
            }

            if (map == null) {
                map = GetMap();
            }

            if (map == null) {
                return;
            }

            Bounds bounds = _collider.bounds;

            Vector3 min = bounds.min;

            var minX = (int) Mathf.Floor(min.x);
            var minY = (int) Mathf.Floor(min.y);

            Vector3 max = bounds.max;

            var maxX = (int) Mathf.Floor(max.x);
            var maxY = (int) Mathf.Floor(max.y);

            for (int i = minX; i <= maxX; ++i) {
                for (int j = minY; j <= maxY; ++j) {
                    map.SetPropValue(i, j, val);
                }
            }
        }

        /// <summary>
        /// Shake strength falls off linearly with distance. With CameraShakeRange 20 and a player 5
        /// away, the factor is 1 - 5/20 = 0.75, so a strength of 0.1 becomes 0.075. A player at the
        /// edge of the range gets 0 and is skipped.
        /// </summary>
        protected void DoScreenShake(float duration, float str) {
            List<GameObject> players = FindPlayersInRange(CameraShakeRange);

            foreach (GameObject player in players) {
                float factor = Mathf.Clamp01(1 - Vector3.Distance(player.transform.position, transform.position) / CameraShakeRange);
                float adjustedShake = str * factor;

                if (MMath.Approx(adjustedShake, 0, 0.001f)) {
                    continue;
                }

                player.GetComponent<Player>().CallShakeCamera(duration, adjustedShake);
            }
        }

        /// <summary>
        /// Returns tagged players on this object's layer within range. It compares squared
        /// distances, so no square root is taken, and a player exactly at the range is included.
        /// </summary>
        protected List<GameObject> FindPlayersInRange(float range) {
            var objs = new List<GameObject>();
            List<GameObject> players = TagSystem.AllGameObjectsForTag("player");

            float sqRange = range * range;

            foreach (GameObject player in players) {
                if (player.layer != gameObject.layer) {
                    continue;
                }

                float sqDist = (transform.position - player.transform.position).sqrMagnitude;
                if (sqDist <= sqRange) {
                    objs.Add(player);
                }
            }

            return objs;
        }
    }
}
