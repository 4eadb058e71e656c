/*
 * Timed effect on an actor, driven by calling Update each frame. Each call advances time, fires a
 * damage tick when one is due, and removes the effect from its owner once its duration has passed.
 * Owner must be set before OnAddition or Update, because ticks and removal go through it. Only
 * Poison deals tick damage: once immediately on addition, then every TickRate seconds.
 */
using System;
using UnityEngine;

namespace Alsatix.Monocles {
    [Serializable]
    public class StatusEffect {
        private float _sinceStart;
        private float _sinceTick;

        public Actor Attacker;
        public int DamagePerTick;
        public float Duration;
        public Actor Owner;
        public float SlowRate;

        public float TickRate;
        public StatusEffectType Type;

        public StatusEffect() {
        }

        public StatusEffect(StatusEffect toCopy) {
            Clone(toCopy);
        }

        /// <summary>
        /// Copies the configuration only. Owner is cleared, while Attacker and the timers keep this
        /// instance's own values, so a copy must be given an owner before use.
        /// </summary>
        public StatusEffect Clone(StatusEffect toCopy) {
            Type = toCopy.Type;
            Duration = toCopy.Duration;
            TickRate = toCopy.TickRate;
            DamagePerTick = toCopy.DamagePerTick;
            SlowRate = toCopy.SlowRate;
            Owner = null;

            return this;
        }

        public StatusEffect Clone() {
            return new StatusEffect(this);
        }

        /// <summary>
        /// Restarts the duration only. The tick timer keeps running, so ticks stay on their rhythm.
        /// </summary>
        public void Refresh() {
            _sinceStart = 0;
        }

        public void Update() {
            UpdateTime();
            TickIfNecessary();
            RemoveIfNecessary();
        }

        public void OnAddition() {
            if (IsTickType()) {
                DoTick();
            }
        }

        private void UpdateTime() {
            _sinceStart += Time.deltaTime;
            _sinceTick += Time.deltaTime;
        }

        private bool IsTickType() {
            switch (Type) {
                case StatusEffectType.Poison:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Subtracting TickRate rather than zeroing keeps the leftover time. At most one tick fires
        /// per frame, so after a long frame any further due ticks follow on later frames.
        /// </summary>
        private void TickIfNecessary() {
            if (IsTickType() && _sinceTick >= TickRate) {
                DoTick();
                _sinceTick -= TickRate;
            }
        }

        private void DoTick() {
            Destroyable destroyable = Owner.GetComponent<Destroyable>();
            destroyable.TakeGenericHit(Attacker, DamagePerTick);
        }

        private void RemoveIfNecessary() {
            // A Duration of zero or less never expires.
            if (Duration > 0 && _sinceStart >= Duration) {
                RemoveFromOwner();
            }
        }

        private void RemoveFromOwner() {
            Owner.RemoveStatusEffect(this);
        }
    }
}
