/*
 * On a Die message, like the one Destroyable sends, removes the keygun from every tagged player
 * holding one.
 */
using System.Collections.Generic;
using BetterTags;
using UnityEngine;

namespace Alsatix.Monocles {
  public class Door : MonocleBehavior {
    void Die() {
      List<GameObject> all = TagSystem.AllGameObjectsForTag("player");
      foreach (GameObject go in all) {
        Player p = go.GetComponent<Player>();
        if (p.Inventory.HasKeygun()) {
          p.Inventory.CallRemoveGun("keygun");
        }
      }
    }
  }
}
