/*
 * Forwards the chosen collision callbacks from this object's collider to Handler via SendMessage,
 * each gated by its flag; with no Handler nothing is sent.
 */
using UnityEngine;

namespace Alsatix.Monocles {
  public class CollisionProxy : MonoBehaviour {
    public bool ProxyEnter = false;
    public bool ProxyExit = false;
    public bool ProxyStay = false;
    public MonoBehaviour Handler = null;

    private void OnCollisionEnter(Collision c) {
      if (ProxyEnter && Handler != null) {
        Handler.SendMessage("OnCollisionEnter", c);
      }
    }

    private void OnCollisionStay(Collision c) {
      if (ProxyStay && Handler != null) {
        Handler.SendMessage("OnCollisionStay", c);
      }
    }

    private void OnCollisionExit(Collision c) {
      if (ProxyExit && Handler != null) {
        Handler.SendMessage("OnCollisionExit", c);
      }
    }
  }
}
