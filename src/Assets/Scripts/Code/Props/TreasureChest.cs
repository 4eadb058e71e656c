/*
 * Prop variant that opens instead of breaking. Once a hit leaves its Destroyable at zero HP while
 * the chest is closed, it plays an opening animation. When that animation completes, it rolls its
 * loot and then dies through Prop.Die.
 */
using System.Collections.Generic;
using Alsatix.Monocles;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles {
    public class TreasureChest : Prop {
        private enum ChestState {
            Closed,
            Opening,
            Open
        }

        private ChestState _chestState;
        public SpriteAnimator Animator;

        public int LootCount;
        public List<string> RequiredSpawns;

        public void OnHit(HitData data) {
            var d = GetComponent<Destroyable>();
            // The Closed check starts the opening only once, even if more hits arrive during the
            // animation.
            if (d.CurrentHP <= 0 && _chestState == ChestState.Closed) {
                StartOpening();
            }
        }

        /// <summary>
        /// Empty handler, so false hits on a chest emit no debris.
        /// </summary>
        public void OnFalseHit() {
        }

        private void StartOpening() {
            _chestState = ChestState.Opening;
            Animator.PlaySpecificAnimation("treasure chest large-open");
        }

        private void SpawnTreasure() {
            Vector3 spawnPos = transform.position;
            spawnPos.y += 0.25f;

            LootTable table = Catalog<LootTable>.GetEntryByName(LootTable);
            // Rolls LootCount times from the chest's own table, then once from each table named in
            // RequiredSpawns, all a quarter unit above the chest.
            for (int i = 0; i < LootCount; i++) {
                table.RollForAndSpawnLoot(transform.parent.gameObject, spawnPos, Random.Range(1f, 2f));
            }

            foreach (string loot in RequiredSpawns) {
                table = Catalog<LootTable>.GetEntryByName(loot);
                table.RollForAndSpawnLoot(transform.parent.gameObject, spawnPos, Random.Range(1f, 2f));
            }
        }

        private void OnAnimationComplete(SpriteAnimator anim) {
            SpawnTreasure();
            // Die also runs SpawnLoot unless SpecialLootHandling is set.
            Die();
        }
    }
}
