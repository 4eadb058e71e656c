using Alsatix.Monocles;
using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// Behavior for a health bar that tracks boss health in the upper righthand corner
    /// </summary>
    public class BossHealthBar : MonoBehaviour
    {
        // Bar that actually represnts the health
        public UISprite Bar;

        // Range of sizes for the indicator
        public Vector2 Range;

        /// <summary>
        /// Object shown or hidden for the whole bar; Update keeps it active only while ToTrack is
        /// set.
        /// </summary>
        public GameObject Root;

        // Destroyable object we are tracking
        public Destroyable ToTrack;

        /// <summary>
        /// Sets the object to track for health
        /// </summary>
        public void SetTracking(Destroyable d)
        {
            ToTrack = d;
        }

        /// <summary>
        /// Sets whether the tracker should be visible or not
        /// </summary>
        public void SetVisible(bool val)
        {
            var hud = BetterTags.TagSystem.GameObjectForTag("hud");
            // Without a hud-tagged object this does nothing, the same early exit Update uses.
            if (hud == null)
                return;
            Root.SetActive(val);
        }

        /// <summary>
        /// Sets the percentage of filled in health
        /// </summary>
        public void SetPercentage(float value)
        {
            // Only the x scale changes, so 0.5 draws the bar at half its authored width; the value
            // is not clamped.
            var scale = Bar.transform.localScale;
            scale.x = value;
            Bar.transform.localScale = scale;
        }

        /// <summary>
        /// Update scale of health bar
        /// </summary>
        void UpdateHealth()
        {
            // The cast forces float division even if both operands are integers: 30 of 120 HP
            // gives 0.25, not 0.
            var pct = (ToTrack.CurrentHP / (float)ToTrack.GetMaxHP());
            SetPercentage(pct);
        }

        #region Unity Events

        // Update visibility of the health bar
        void Update()
        {
            var hud = BetterTags.TagSystem.GameObjectForTag("hud");
            if (hud == null)
                return;

            // Visibility follows ToTrack: shown while it is set, hidden once it is null.
            if (ToTrack != null)
            {
                // The activeSelf check avoids calling SetActive every frame.
                if (!Root.activeSelf)
                    Root.SetActive(true);

                UpdateHealth();
            }
            else if (Root.activeSelf)
                Root.SetActive(false);
        }
        #endregion
    }
}
