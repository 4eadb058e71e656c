/*
 * Deals one burst of area damage, either as soon as it starts (Delay 0) or after Delay seconds. It
 * gathers colliders within Radius on its own layer, drops those that fail the tag filter, the
 * shooter's actor and dead actors, and passes a single shared HitData to every IDestroyable found.
 * _finished stops the explosion from going off more than once.
 */
using System;
using BetterTags;
using UnityEngine;

namespace Alsatix.Monocles {
  public class Explosion : MonoBehaviour {
    [NonSerialized]
    protected float _damageModfier = 1;
    private bool _finished;
    private float _sinceStart;
    public float Delay;
    public int ExplosionDamage;
    public string[] FilterTags;
    public float KnockbackForce;
    public float Radius;
    public Actor ShotBy;




    /// <summary>
    /// Scales ExplosionDamage, for example 10 with a modifier of 1.5 gives 15.
    /// </summary>
    public void SetDamageModifier(float dm) {
      this._damageModfier = dm;
    }




    private void Start() {
      this._sinceStart = 0;
      this._finished = false;

      // An explosion with no delay fires in Start. Update then sees _finished and does nothing.
      if (this.Delay == 0) {
        this.DoExplosion();
      }
    }


    private void Update() {
      if (this._finished) {
        return;
      }

      this._sinceStart += Time.deltaTime;

      if (this._sinceStart >= this.Delay) {
        this.DoExplosion();
      }
    }




    private void DoExplosion() {
      this._finished = true;

      // The layer mask keeps only colliders on the explosion's own layer.
      var hits = Physics.OverlapSphere(this.transform.position, this.Radius, 1 << this.gameObject.layer);
      var hData = new HitData();

      if (this.ShotBy != null) {
        hData.Attacker = this.ShotBy.gameObject;
      }

      // The cast truncates: 10 × 1.25 = 12.5 becomes 12 damage.
      hData.Damage = (int)(this.ExplosionDamage * this._damageModfier);
      hData.Knockback = this.KnockbackForce;
      hData.Location = this.transform.position;

      foreach (var c in hits) {
        if (!this.TagMatch(c)) {
          continue;
        }

        var a = c.GetComponent<Actor>();

        // Skips the actor that caused the explosion and any actor that is already dead.
        if (a == this.ShotBy || (a != null && a.IsDead)) {
          continue;
        }

        var d = c.GetComponent<IDestroyable>();

        if (d != null) {
          d.TakeDamage(hData);
        }
      }
    }


    private bool TagMatch(Collider c) {
      // An empty FilterTags array lets every collider through. Otherwise a collider needs at least
      // one of the tags.
      if (this.FilterTags.Length == 0) {
        return true;
      }

      var go = c.gameObject;

      for (var i = 0; i < this.FilterTags.Length; i++) {
        if (go.HasTag(this.FilterTags[i])) {
          return true;
        }
      }

      return false;
    }
  }
}
