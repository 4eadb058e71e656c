/*
 * Lazily created singleton that calls UpdateFromCaller on registered objects once per frame from
 * its own Update, and tags itself so it can be found. The list is walked backwards so entries can
 * be added or removed during a pass, and null entries are dropped as they are met.
 */
using System.Collections.Generic;
using BetterTags;
using UnityEngine;

namespace Alsatix.Monocles {
    public class UpdateCaller : MonoBehaviour {
        private static UpdateCaller _instance;
        private readonly List<IUpdateable> _updateList = new List<IUpdateable>();

        [System.Obsolete("Temporarily deprecated until bugs can be worked out")]
        public static UpdateCaller Instance {
            get {
                // The first access creates a new GameObject holding the component, and later
                // accesses reuse it.
                if (_instance == null) {
                    var obj = new GameObject("- Update Caller");
                    _instance = obj.AddComponent<UpdateCaller>();
                }

                return _instance;
            }
        }

        [System.Obsolete("Temporarily deprecated until bugs can be worked out")]
        public void AddItem(IUpdateable toAdd) {
            _updateList.Add(toAdd);
        }

        [System.Obsolete("Temporarily deprecated until bugs can be worked out")]
        public void RemoveItem(IUpdateable toRemove) {
            _updateList.Remove(toRemove);
        }

        private void Start() {
            gameObject.AddTag("update_caller");
        }

        private void Update() {
            // Starting from the count at the beginning of the pass means items added during the
            // pass are not updated until the next frame.
            for (int i = _updateList.Count - 1; i >= 0; i--) {
                // Skips an index that no longer exists because the list shrank during an earlier
                // UpdateFromCaller call in this pass.
                if (i >= _updateList.Count) {
                    continue;
                }

                if (_updateList[i] == null) {
                    _updateList.RemoveAt(i);
                    continue;
                }

                _updateList[i].UpdateFromCaller();
            }
        }
    }
}
