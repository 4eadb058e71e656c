/*
 * Declares the damage entry points that networked hittable objects implement: one per kind of hit,
 * plus TakeDamage, which takes all of a hit's details in one HitData bundle.
 */
using BetterTags;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
    public abstract class IDestroyable : NetworkedComponent {
        public abstract void TakeGenericHit(Actor hitBy, int damage);
        public abstract void TakeMeleeHit(Actor hitBy, int damage, float knockback);
        public abstract void TakeRangedHit(Bullet b, int damage);

        public abstract void TakeDamage(HitData data);
    }

    /// <summary>
    /// Plain data carrier for one hit. Trap fills it through the empty constructor and field
    /// assignments before calling TakeDamage.
    /// </summary>
    public class HitData {
        public GameObject Attacker;
        public int Damage;
        public float Knockback;
        public Vector3 Location;

        public HitData() {
        }

        public HitData(GameObject attacker, Vector3 location, int damage, float knockback) {
            Attacker = attacker;
            Location = location;
            Damage = damage;
            Knockback = knockback;
        }
    }
}
