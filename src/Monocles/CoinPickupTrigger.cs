/*
 * Each frame, resizes a sphere trigger to the owner's coin pickup range, computed from BaseRange
 * by the player's stat modifiers, and sends coin loot that enters it flying to that owner.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    public class CoinPickupTrigger : MonoBehaviour
    {
        public float BaseRange;
        public SphereCollider Collider;
        public Player Owner;

        private void Update()
        {
            var range = Owner.GetModifiedStat(BaseRange, EffectStatOptions.CoinPickupRange);
            // The radius is only written when it differs from the current one.
            if (Collider.radius != range)
            {
                Collider.radius = range;
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            var loot = c.GetComponent<LootPickup>();
            if (loot != null && loot.LootInfo.LootType == LootType.Coins)
            {
                loot.CallFlyToPlayer(Owner);
            }
        }
    }
}
