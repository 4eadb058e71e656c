/*
 * Applies a copy of a StatusEffect to actors that enter this trigger and removes it when they
 * leave. Only the instance responsible for the network object does this work. An actor counts only
 * if it is on the field's layer, carries one of TagsToEffect and is not already affected. Entries
 * and effect copies come from two pools of 20, filled in Awake, so at most 20 actors are affected
 * at once. If FieldDuration is positive, the field destroys itself once it has lived that long,
 * and disabling or destroying it strips every effect it applied.
 */
using System;
using System.Collections.Generic;
using BetterTags;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
  public class EffectField : MonocleBehavior {
    [Serializable]
    public class ActiveEffectEntry {
      public Actor Actor;
      public StatusEffect Effect;
    }




    private Queue<StatusEffect> _effectCache;
    private Queue<ActiveEffectEntry> _entryCache;
    private float _fieldTime;
    /// <summary>
    /// The actors that currently hold this field's effect. Each actor appears in it at most once,
    /// because ShouldApply rejects actors already in the list.
    /// </summary>
    private readonly List<ActiveEffectEntry> _affectedActors = new List<ActiveEffectEntry>();
    public float FieldDuration;
    public List<string> TagsToEffect;
    public StatusEffect ToApply;




    public override void Awake() {
      base.Awake();

      this._entryCache = new Queue<ActiveEffectEntry>();
      this._effectCache = new Queue<StatusEffect>();

      // Every pooled entry gets a matching effect instance, so the two pools hold the same count.
      for (var i = 0; i < 20; i++) {
        this._entryCache.Enqueue(new ActiveEffectEntry());
        this._effectCache.Enqueue(new StatusEffect());
      }
    }




    private void Update() {
      if (!NetworkManager.ResponsibleForObject(this.NetworkObj)) {
        return;
      }

      // A FieldDuration of zero or less keeps the field alive until something else removes it.
      if (this.FieldDuration > 0) {
        if (this._fieldTime >= this.FieldDuration) {
          this.Die();
        }
      }

      this._fieldTime += Time.deltaTime;

      for (var i = this._affectedActors.Count - 1; i >= 0; i--) {
        this.ApplyEffect(this._affectedActors[i].Actor);
      }
    }




    private void OnTriggerEnter(Collider c) {
      if (!NetworkManager.ResponsibleForObject(this.NetworkObj)) {
        return;
      }

      var a = c.GetComponent<Actor>();

      if (a != null) {
        this.ApplyEffect(a);
      }
    }


    private void OnTriggerExit(Collider c) {
      if (!NetworkManager.ResponsibleForObject(this.NetworkObj)) {
        return;
      }

      var a = c.GetComponent<Actor>();

      if (a != null) {
        this.RemoveEffect(a);
      }
    }




    /// <summary>
    /// In networked games the destroy goes through NetworkManager, which then fires OnDestroy and
    /// ClearActors.
    /// </summary>
    private void Die() {
      if (NetworkManager.IsNetworkedGame) {
        NetworkManager.Destroy(this.gameObject);
      } else {
        Destroy(this.gameObject);
      }
    }




    private void OnDestroy() {
      this.ClearActors();
    }


    private void OnDisable() {
      this.ClearActors();
    }




    private void ClearActors() {
      // Walks the list backward because RemoveEffect takes entries out of it.
      for (var i = this._affectedActors.Count - 1; i >= 0; i--) {
        this.RemoveEffect(this._affectedActors[i].Actor);
      }
    }




    private void ApplyEffect(Actor a) {
      // Once all 20 pooled entries are in use, further actors are ignored until one leaves.
      if (!this.ShouldApply(a) || this._entryCache.Count == 0) {
        return;
      }

      var entry = this._entryCache.Dequeue();

      entry.Actor = a;
      entry.Effect = this._effectCache.Dequeue();
      // Copies ToApply's settings into the pooled instance, so each actor gets its own effect
      // object.
      entry.Effect.Clone(this.ToApply);

      this._affectedActors.Add(entry);
      a.AddStatusEffect(entry.Effect);
    }


    private bool ShouldApply(Actor a) {
      if (a.gameObject.layer != this.gameObject.layer) {
        return false;
      }

      var shouldApply = false;

      for (var i = 0; i < this.TagsToEffect.Count; i++) {
        var tag = this.TagsToEffect[i];

        if (a.HasTag(tag)) {
          shouldApply = true;

          break;
        }
      }

      if (!shouldApply) {
        return false;
      }

      return !this.AlreadySeenActor(a);
    }


    private bool AlreadySeenActor(Actor a) {
      for (var i = 0; i < this._affectedActors.Count; i++) {
        var entry = this._affectedActors[i];

        if (entry.Actor == a) {
          return true;
        }
      }

      return false;
    }




    /// <summary>
    /// Takes the effect off the actor, then returns the effect and the cleared entry to their pools
    /// for reuse.
    /// </summary>
    private void RemoveEffect(Actor a) {
      var entry = this.FindEntry(a);

      if (entry != null) {
        entry.Actor.RemoveStatusEffect(entry.Effect);
        this._affectedActors.Remove(entry);
        this._effectCache.Enqueue(entry.Effect);
        entry.Actor = null;
        entry.Effect = null;
        this._entryCache.Enqueue(entry);
      }
    }


    private ActiveEffectEntry FindEntry(Actor a) {
      for (var i = 0; i < this._affectedActors.Count; i++) {
        var entry = this._affectedActors[i];

        if (entry.Actor == a) {
          return entry;
        }
      }

      return null;
    }
  }
}
