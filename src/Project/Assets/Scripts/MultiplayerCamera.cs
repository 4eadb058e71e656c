/*
 * Frames all living tracked players with a perspective camera, plus every tagged boss when the
 * first boss shares their layer. Each late update averages those positions into a target and eases
 * toward it. Without a boss it leads along the players' mean velocity. It then fits the field of
 * view to their padded bounding box and keeps the view inside the current floor's map. In
 * networked games the list is first narrowed to the local main player, or to a living player once
 * the main player dies. The layer of the last living player drives the culling mask and the map
 * lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using BetterTags;
using Alsatix.Networking;
using Mapgen.Common;

namespace Alsatix.Monocles {
    public class MultiplayerCamera : MonoBehaviour {
        /// <summary>
        /// Rebuilt every frame. It holds the objects whose positions bound the field of view.
        /// </summary>
        private readonly List<GameObject> _actors = new List<GameObject>(10);
        private Camera _camera;
        private List<GameObject> _bosses = new List<GameObject>(5);
        private bool _firstRun = true;
        /// <summary>
        /// A change in the framed count, or a target jump over 0.5, starts a one-second window of
        /// slow easing.
        /// </summary>
        private int _lastCount;
        private float _lerpTime;
        public Vector2 BossFOVRange;
        /// <summary>
        /// A smoothed look-ahead offset that persists between frames.
        /// </summary>
        private Vector3 _vel = Vector3.zero;
        public float FollowVelMultiplier;
        public float FOVOffset = 5.0f;
        public Vector2 FOVRange;

        public float HurryFactor;

        public float LookDamping;
        /// <summary>
        /// These are bits 19 and 20, which are always rendered along with the players' layer.
        /// </summary>
        private readonly int RequiredLayers = 0x180000;

        public List<Actor> Players;
        public Actor MainPlayer;

        private void Start() {
            _camera = GetComponent<Camera>();
        }

        private void GetBoss() {
            _bosses =  TagSystem.AllGameObjectsForTag("boss");
        }

        /// <summary>
        /// Adding the same player twice is ignored. isMain still marks it as main even when it is
        /// already listed.
        /// </summary>
        public void AddPlayer(Player toAdd, bool isMain = false) {
            if (!Players.Contains(toAdd))
                Players.Add(toAdd);

            if (isMain) {
                MainPlayer = toAdd;
            }
        }
        
        private void UpdateNetworkPlayerList() {
            // Nothing changes until a main player has been assigned.
            if (MainPlayer == null) return;
            // When the main player dies it is dropped. The list is rebuilt only if a dead player
            // remains or the list is empty. It then holds the first living tagged player, or the
            // dead main player as a fallback, so it never ends up empty.
            if (MainPlayer.IsDead) {
                Players.Remove(MainPlayer);
                bool needsNew = false;

                if (Players.Count > 0) {
                    for (int i = 0; i < Players.Count; i++) {
                        if (Players[i].IsDead) {
                            needsNew = true;
                            break;
                        }
                    }
                } else {
                    needsNew = true;
                }

                if (needsNew) {
                    // Find any remaining player to focus on...
                    List<Player> allPlayers = FindAllPlayers();
                    Players.Clear();
                    if (allPlayers.Count > 0) {
                        Players.Add(allPlayers[0]);
                    } else {
                        // Game over-- we just die...
                        Players.Add(MainPlayer);
                    }
                }
            } else {
                // While the main player lives, the list is reset to it only when the main player
                // is missing. Other entries alongside it are kept.
                if (!Players.Contains(MainPlayer)) {
                    Players.Clear();
                    Players.Add(MainPlayer);
                }
            }
        }

        private List<Player> FindAllPlayers() {
            List<GameObject> players = TagSystem.AllGameObjectsForTag("player");
            var livingPlayers = new List<Player>(4);
            // Every object tagged "player" is expected to carry a Player component.
            for (int i = 0; i < players.Count; i++) {
                var p = players[i].GetComponent<Player>();
                if (!p.IsDead)
                    livingPlayers.Add(p);
            }
            return livingPlayers;
        }

        private void LateUpdate() {

            if (NetworkManager.IsNetworkedGame)
                UpdateNetworkPlayerList();

            if (Players.Count == 0) return;
            int innerCount = 0;

            int usedLayer = 0;

            int count = 0;
            Vector3 pos = Vector3.zero;
            Vector3 look = Vector3.zero;
            // usedLayer ends up as the layer of the last living player in list order.
            foreach(Actor p in Players) {
                if (p != null && !p.IsDead) {
                    innerCount++;
                    pos += GetPosition(p);
                    usedLayer = p.gameObject.layer;

                    var player = p as Player;
                    if (player != null) {
                        var vel = player.Velocity;
                        // Players that are practically still are left out of the look average, so
                        // standing players do not dilute the lead.
                        if (!MMath.Approx(vel.magnitude, 0, .001f)) {
                            look += (Vector3)vel;
                            count++;
                        }
                    }
                }
            }

            // Example: velocities (4,0) and (0,2) average to a look of (2,1).
            if (count > 0)
                look /= count;

            _actors.Clear();
            // Iterating backwards lets destroyed entries be removed in the same loop.
            for (int i = Players.Count - 1; i >= 0; i--) {
                if (Players[i] == null) {
                    Players.RemoveAt(i);
                    continue;
                }
                
                if (!Players[i].IsDead) {
                    _actors.Add(Players[i].gameObject);
                }
            }


            GetBoss();
            bool usingBoss = false;
            // Bosses count only when the first one is on the players' layer, which stops a boss on
            // another floor from pulling the camera.
            if (_bosses != null && _bosses.Count > 0 && _bosses[0].layer == usedLayer)
            {
                innerCount += _bosses.Count;
                for (int i = 0; i < _bosses.Count; i++)
                    pos += GetPosition(_bosses[i]);
                usingBoss = true;

                _actors.AddRange(_bosses);
            }

            // When innerCount is zero, the return below discards this result before it is used.
            pos /= innerCount;
            pos.z = -10;
            if (innerCount == 0) return;

            // The first run records the count without starting an easing window.
            if (_firstRun) {
                _lastCount = innerCount;
                _firstRun = false;
            }
            else if (_lastCount != innerCount || (pos - transform.position).magnitude > 0.5f) {
                // The distance here also includes z, because the target's z is fixed at -10.
                _lastCount = innerCount;
                _lerpTime = 1.0f;
            }

            if (_lerpTime > 0) {
                // During the window the camera moves 1% of the remaining gap per frame, and
                // afterwards it snaps to the target. The rate depends on frame rate, not time.
                transform.position = Vector3.Lerp(transform.position, pos, .01f);
                _lerpTime -= Time.deltaTime;
            }
            else
                transform.position = pos;

            // The camera renders only the players' layer plus the required layers.
            _camera.cullingMask = (1<<usedLayer) | RequiredLayers;
            // The velocity lead is skipped during boss framing.
            if (!usingBoss)
                AdjustForLook(pos, look, count);

            DetermineFOV(usingBoss);

            ClampToMap(usedLayer);
        }

        /// <summary>
        /// Shifts the camera so its view at the z = 0 plane stays within 0 to Width and 0 to
        /// Height. Corner 0 is the bottom-left and corner 2 the top-right. An axis is left alone
        /// when the view is wider or taller than the map.
        /// </summary>
        private void ClampToMap(int layer) {
            var map = GetMapForCameraLayer(layer);
            if (map == null) return;
            int mapWidth = map.Width;
            int mapHeight = map.Height;

            var pos = transform.position;
            var corners = NGUITools.GetWorldCorners(_camera, -pos.z);
            float width = corners[2].x - corners[0].x;
            float height = corners[2].y - corners[0].y;
            bool widthFits = width < mapWidth;
            bool heightFits = height < mapHeight;

            if (widthFits && corners[0].x < 0) {
                pos.x += -corners[0].x;
            }

            if (heightFits && corners[0].y < 0) {
                pos.y += -corners[0].y;
            }

            if (widthFits && corners[2].x > mapWidth) {
                float diff = corners[2].x - mapWidth;
                pos.x -= diff;
            }

            if (heightFits && corners[2].y > mapHeight) {
                float diff = corners[2].y - mapHeight;
                pos.y -= diff;
            }
            
            transform.position = pos;
        }

        private Map GetMapForCameraLayer(int layer) {
            GameObject zoneObject = TagSystem.GameObjectForTag("zone");
            if (zoneObject == null) return null;
            var zone = zoneObject.GetComponent<ZoneObject>().Zone;
            // The floor index is the layer minus the level-0 layer. A floor beyond the zone's list
            // yields null, and clamping is then skipped.
            int floorIndex = layer - LayerConstants.LEVEL_0_NUMBER;
            if (zone.Floors.Count <= floorIndex) return null;
            return zone.Floors[floorIndex];
        }

        /// <summary>
        /// The camera aims at an actor's vertical middle, raising its position by the collider's
        /// half-height or, without a collider, by the sprite extent.
        /// </summary>
        private Vector3 GetPosition(Actor toCheck) {
            var collider = toCheck.GetCollider();
            Vector3 pos = toCheck.transform.position;
            if (collider != null) {
                pos.y += collider.bounds.extents.y;
            } else {
                pos.y += toCheck.GetSpriteHeightExtent();
            }

            return pos;
        }

        private Vector3 GetPosition(GameObject toCheck) {
            var actor = toCheck.GetComponent<Actor>();
            if (actor != null)
                return GetPosition(actor);

            return toCheck.transform.position;
        }

        private void AdjustForLook(Vector3 pos, Vector3 look, int count) {
            // Damping is multiplied by HurryFactor when the target opposes the current offset. The
            // dot product is not normalised, so magnitudes affect that test. Damping doubles when
            // nobody moves, which pulls the offset back to zero faster.
            var target = look * FollowVelMultiplier;
            float damp = LookDamping;
            if (Vector3.Dot(target, _vel) < -.8f) {
                damp *= HurryFactor;
            } else if (count == 0) {
                damp *= 2f;
            }

            _vel = Vector3.Lerp(_vel, target, damp * Time.deltaTime);
            Vector3 newPos = new Vector3(pos.x, pos.y, transform.position.z) + _vel;
            float diff = (newPos - pos).magnitude;
            // Offsets under 0.05 leave the camera at the averaged target.
            if (diff < .05f)
                return;

            transform.position = newPos;

        }

        /// <summary>
        /// Fits the padded bounding box of the framed objects' transforms, using its height or its
        /// width converted by the aspect ratio, whichever needs more. The vertical field of view
        /// comes from the half-height over a distance of 10. Example: a 20 by 10 box at 16:9 needs
        /// 11.25 vertically, giving 2 × atan(5.625 / 10) ≈ 58.7°. The result is then clamped to the
        /// range and eased 1% per frame.
        /// </summary>
        private void DetermineFOV(bool usingBoss) {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;

            foreach (GameObject go in _actors)
            {
                Vector3 pos = go.transform.position;
                if (pos.x < minX)
                    minX = pos.x;
                if (pos.x > maxX)
                    maxX = pos.x;
                if (pos.y < minY)
                    minY = pos.y;
                if (pos.y > maxY)
                    maxY = pos.y;
            }

            // With nothing framed, the field of view is left unchanged.
            if (minX == float.MaxValue)
                return;

            UnityEngine.Rect rect = new UnityEngine.Rect();
            rect.xMin = minX - FOVOffset;
            rect.xMax = maxX + FOVOffset;
            rect.yMin = minY - FOVOffset;
            rect.yMax = maxY + FOVOffset;

            float aspect = (float)Screen.width / Screen.height;
            float hCalc = rect.height * aspect;
            float vertical = rect.height;
            if (rect.width > hCalc)
            {
                vertical = rect.width / aspect;
            }

            float FOV = 2.0f * Mathf.Atan2(vertical / 2, 10);
            FOV = FOV * 180 / 3.1415926f;

            Vector2 range = usingBoss ? BossFOVRange : FOVRange;
            FOV = Mathf.Clamp(FOV, range.x, range.y);
            FOV = Mathf.Lerp(_camera.fieldOfView, FOV, .01f);
            _camera.fieldOfView = FOV;
        }
    }
}
