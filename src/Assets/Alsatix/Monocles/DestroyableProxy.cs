/*
 * Relays every hit and damage call to ParentDest, so a separate collider object shares one health
 * pool.
 */
using UnityEngine;

namespace Alsatix.Monocles {
  public class DestroyableProxy : IDestroyable {
    public Destroyable ParentDest;

    public override void TakeGenericHit(Actor hitBy, int damage) {
      ParentDest.TakeGenericHit(hitBy, damage);
    }

    public override void TakeMeleeHit(Actor hitBy, int damage, float knockback) {
      ParentDest.TakeMeleeHit(hitBy, damage, knockback);
    }

    public override void TakeRangedHit(Bullet b, int damage) {
      ParentDest.TakeRangedHit(b, damage);
    }

    public override void TakeDamage(HitData data) {
      ParentDest.TakeDamage(data);
    }
  }
}
