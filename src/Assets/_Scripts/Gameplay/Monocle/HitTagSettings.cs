/*
 * Serializable per-tag hit settings: damage, bounce and damage flags.
 */
using UnityEngine;

namespace Alsatix.Monocles {
  [System.Serializable]
  public class HitTagSettings {
    public string Tag;
    public int Damage;
    public bool ShouldBounce;
    public bool ShouldDamage;
  }
}
