/*
 * Forwards each trigger contact to the BladeMummy in Parent, which must be assigned.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
public class PhysicalWeaponTrigger : MonoBehaviour {
  public BladeMummy Parent;

  void OnTriggerEnter(Collider c) {
    Parent.OnEnemyHit(c);
  }
}
}
