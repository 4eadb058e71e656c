using Powers;
using UnityEngine;

namespace Alsatix.Monocles {
    /// <summary>
    /// This node serves as a way to fire a projectile at a provided angle in degrees.
    /// </summary>
    public class FireAtFixedAngle : Node {
        public float Angle;

        public string BulletPrefab;
        public float XOffset;
        public float YOffset;

        public override Node Clone() {
            return new FireAtFixedAngle {
                BulletPrefab = BulletPrefab,
                XOffset = XOffset,
                YOffset = YOffset,
                Angle = Angle
            };
        }

        /// <summary>
        /// Fires one bullet at Angle and succeeds at once, with no dead or target check. The parent
        /// comes from the fixed "parent" key, not a ParentName.
        /// </summary>
        public override ReturnState Tick(Context c) {
            if (_finished) return _finalState;

            var parent = c.Get<BehaviorTreeEnemy>("parent");

            parent.CallSpawnBullet(BulletPrefab, XOffset, YOffset, Angle);

            return SetFinalState(ReturnState.Success);
        }
    }
}
