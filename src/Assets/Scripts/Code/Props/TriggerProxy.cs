/*
 * Forwards trigger events from this object's collider to a handler component, with each kind of
 * event switched on separately, so the handler can react to a collider on a different object.
 */
using UnityEngine;

namespace Alsatix.Monocles {
    public class TriggerProxy : MonoBehaviour {
        public MonoBehaviour Handler;
        public bool ProxyEnter;
        public bool ProxyExit;
        public bool ProxyStay;

        /// <summary>
        /// SendMessage reaches every component on the Handler's GameObject that has a matching
        /// method, not only Handler itself.
        /// </summary>
        private void OnTriggerEnter(Collider c) {
            if (ProxyEnter && Handler != null) {
                Handler.SendMessage("OnTriggerEnter", c);
            }
        }

        private void OnTriggerStay(Collider c) {
            if (ProxyStay && Handler != null) {
                Handler.SendMessage("OnTriggerStay", c);
            }
        }

        private void OnTriggerExit(Collider c) {
            if (ProxyExit && Handler != null) {
                Handler.SendMessage("OnTriggerExit", c);
            }
        }
    }
}
