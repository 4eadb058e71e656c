/*
 * Base component for networked game objects, routing state changes through one pattern. Each
 * public Call method sends an RPC to all peers when the game is networked and this peer is
 * responsible for the object, does nothing on a peer that isn't responsible, and calls the local
 * method directly in single-player. It also tracks enable and quit state, so subclasses can tell a
 * real destruction from one caused by a level load or by quitting. Finally, it plays catalogued
 * sounds and resolves and caches the generated Map that matches the object's current level layer.
 */
using Auditory;
using BetterTags;
using Mapgen.Common;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
    public class MonocleBehavior : NetworkedComponent {
        protected Map _map;
        protected bool Quitting;
        /// <summary>
        /// Set by OnDisable and cleared by OnEnable, so an object destroyed while disabled still
        /// counts as a real destruction in ShouldDoDestroy.
        /// </summary>
        protected bool WasDisabled = false;

        protected virtual void Start() {
        }

        protected virtual void OnEnable() {
            WasDisabled = false;
        }

        protected virtual void OnDisable() {
            WasDisabled = true;
        }
        
        private void OnApplicationQuit() {
            Quitting = true;
        }

        /// <summary>
        /// Returns false during a level load or once the application has begun quitting, so
        /// destroy-time effects are not spawned while the scene is torn down. Otherwise it returns
        /// true if the object is active, or if it was disabled through OnDisable.
        /// </summary>
        protected bool ShouldDoDestroy() {
            if (NetworkManager.InLevelLoad || Quitting) {
                return false;
            }

            return gameObject.activeInHierarchy || WasDisabled;
        }

        public void CallSetLayerRecursively(int newLayer) {
            CallSetLayerRecursively(newLayer, false);
        }

        /// <summary>
        /// On a networked peer that isn't responsible for the object, this call is dropped, and the
        /// change arrives only through the responsible peer's RPC.
        /// </summary>
        public void CallSetLayerRecursively(int newLayer, bool overrideNonDefaultLayer) {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("SetLayerRecursively", SendOptions.All, newLayer, overrideNonDefaultLayer);
                }
            } else {
                SetLayerRecursively(newLayer, overrideNonDefaultLayer);
            }
        }

        /// <summary>
        /// The Call method invokes this by its string name, so renaming it breaks the RPC.
        /// </summary>
        [OwnerRpc]
        protected void SetLayerRecursively(int newLayer, bool overrideNonDefaultLayer) {
            gameObject.SetLayer(newLayer, overrideNonDefaultLayer);
        }

        public void CallSetParent(string tag) {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("SetParent", SendOptions.All, tag);
                }
            } else {
                SetParent(tag);
            }
        }

        /// <summary>
        /// Parents this object to whatever the tag system returns for the tag. If nothing is found,
        /// it logs a warning and leaves the parent unchanged.
        /// </summary>
        [OwnerRpc]
        protected void SetParent(string tag) {
            GameObject parent = BetterTags.TagSystem.GameObjectForTag(tag);
            if (parent == null) {
                Debug.LogWarning("Can't find tag: " + tag);
                return;
            }

            gameObject.transform.parent = parent.transform;
        }

        public void CallAddTag(string tag) {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("AddNewTag", SendOptions.All, tag);
                }
            } else {
                AddNewTag(tag);
            }
        }

        [OwnerRpc]
        protected void AddNewTag(string tag) {
            gameObject.AddTag(tag);
        }

        public void CallSetTransform(Vector3 pos, Quaternion rot, Vector3 scale) {
            if (NetworkManager.IsNetworkedGame) {
                if (NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("SetTransformInfo", SendOptions.All, pos, rot, scale);
                }
            } else {
                SetTransformInfo(pos, rot, scale);
            }
        }

        [OwnerRpc]
        protected void SetTransformInfo(Vector3 pos, Quaternion rot, Vector3 scale) {
            transform.position = pos;
            transform.rotation = rot;
            transform.localScale = scale;
        }

        protected void PlaySFXAtPosition(string name, float pitch = 1.0f) {
            PlaySFXAtPosition(name, transform.position, pitch);
        }

        /// <summary>
        /// An unknown name only logs a warning, so a misspelt sound plays nothing without any
        /// error.
        /// </summary>
        protected void PlaySFXAtPosition(string name, Vector3 position, float pitch = 1.0f) {
            SoundEffect effect = Catalog<SoundEffect>.GetEntryByName(name);
            if (effect == null) {
                Debug.LogWarning("Can't find sound effect with name: " + name);
                return;
            }

            effect.PlayAtPosition(position, pitch);
        }

        /// <summary>
        /// The cached map is reused only while its Layer still equals this object's layer, so
        /// moving the object to another level layer forces a fresh lookup.
        /// </summary>
        protected Map GetMap() {
            if (_map != null && _map.Layer == gameObject.layer) {
                return _map;
            }

            // Only objects on the level 0 to level 4 layers have a map. Any other layer returns
            // null without touching the cache.
            if (gameObject.layer < LayerConstants.LEVEL_0_NUMBER || gameObject.layer > LayerConstants.LEVEL_4_NUMBER) {
                return null;
            }

            GameObject zoneObject = BetterTags.TagSystem.GameObjectForTag("zone");
            if (zoneObject == null) {
                return null;
            }

            Zone zone = zoneObject.GetComponent<ZoneObject>().Zone;

            // The floor index is the layer's offset from the level 0 layer. For example, an object
            // two layers above level 0 reads zone.Floors[2], and gets null if the zone has only
            // two floors.
            int depth = gameObject.layer - LayerConstants.LEVEL_0_NUMBER;
            if (zone.Floors.Count <= depth) {
                return null;
            }

            _map = zone.Floors[depth];
            return _map;
        }
    }
}
