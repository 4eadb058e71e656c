/*
 * Kills any prop that collides with this object, but only on the peer responsible for that prop.
 * It sends the prop the Die message on contact and again on every frame the contact lasts.
 */
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
    public class PropDestroyer : MonoBehaviour {
        void OnCollisionEnter(Collision c) {
            Prop p = c.gameObject.GetComponent<Prop>();
            if (p != null && NetworkManager.ResponsibleForObject(p.GetNetworkedObject())) {
                p.SendMessage("Die");
            }
        }

        /// <summary>
        /// Sending again while the contact lasts is harmless, because Die returns early once IsDead
        /// is set.
        /// </summary>
        void OnCollisionStay(Collision c) {
            Prop p = c.gameObject.GetComponent<Prop>();
            if (p != null && NetworkManager.ResponsibleForObject(p.GetNetworkedObject())) {
                p.SendMessage("Die");
            }
        }
    }
}
