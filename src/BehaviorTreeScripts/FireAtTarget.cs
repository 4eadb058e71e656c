using Powers;
using UnityEngine;

namespace Alsatix.Monocles {
    /// <summary>
    /// Serves as an action node for firing at the aggro-ed enemy.
    /// </summary>
    public class FireAtTarget : Node {
        /// <summary>
        /// The name of the projectile prefab that should be used to create the bullet.
        /// </summary>
        public string BulletPrefab;

        /// <summary>
        /// The name of the creature who is firing the shot. Indexed in context.
        /// </summary>
        public string ParentName;

        /// <summary>
        /// The x offset from the parent that should be used as a shot origin.
        /// </summary>
        public float XOffset;

        /// <summary>
        /// The y offset from the parent that should be used as a shot origin.
        /// </summary>
        public float YOffset;

        public override Node Clone() {
            return new FireAtTarget {
                ParentName = ParentName,
                BulletPrefab = BulletPrefab,
                XOffset = XOffset,
                YOffset = YOffset
            };
        }

        public override ReturnState Tick(Context c) {
            if (_finished) {
                return _finalState;
            }

            var parent = c.Get<BehaviorTreeEnemy>(ParentName);

            // A dead or targetless parent fails without firing.
            if (parent.IsDead || !parent.HasTarget()) {
                return SetFinalState(ReturnState.Failure);
            }

            var target = parent.GetTarget();

            // The direction is measured from the offset shot origin, so the bullet heads at the
            // target from where it spawns.
            var shotOrigin = parent.transform.position;
            shotOrigin.x += XOffset;
            shotOrigin.y += YOffset;

            var targetDir = target.transform.position - shotOrigin;
            targetDir.Normalize();

            // Converts to degrees counterclockwise from +X. A target straight above the origin
            // gives Atan2(1, 0) = 90.
            var shotAngle = Mathf.Atan2(targetDir.y, targetDir.x) * 180f / Mathf.PI;
            parent.CallSpawnBullet(BulletPrefab, XOffset, YOffset, shotAngle);
            return SetFinalState(ReturnState.Success);
        }
    }
}
