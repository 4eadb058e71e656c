using System.Linq;
using Alsatix.Monocles;
using UnityEngine;

namespace Alsatix.Monocles {
    /// <summary>
    /// This acts as the indicator for overheat stuff
    /// </summary>
    public class OverheatUI : MonoBehaviour {
        /// <summary>
        /// Which of the player's gun slots this indicator tracks; it is passed straight to
        /// GetGunAtIndex.
        /// </summary>
        public int GunIndex;

        public UISprite Backing;
        public UISprite ProgressBar;
        public UISprite OverheatIcon;

        public Player Player;

        private void Update() {
            if (this.Player == null) {
                this.UpdateForGun(null);
                return;
            }

            Gun myGun = this.Player.GetGunAtIndex(this.GunIndex);
            this.UpdateForGun(myGun);
        }

        /// <summary>
        /// A null gun hides all three sprites. Otherwise the bar shows the remaining overheat in
        /// red, or the heat buffer in orange.
        /// </summary>
        private void UpdateForGun(Gun gun) {
            if (gun == null) {
                this.Backing.enabled = false;
                this.ProgressBar.enabled = false;
                this.OverheatIcon.enabled = false;

                return;
            }

            this.Backing.enabled = true;
            this.ProgressBar.enabled = true;

            // Get the info from the gun if it exists, and display it. Show the gun icon
            // when we're overheating
            bool isOverheating = gun.IsOverheating();
            this.OverheatIcon.enabled = isOverheating;

            float fullness = isOverheating ? gun.GetOverheatPercRemaining() : gun.GetHeatBufferPercentage();
            this.ProgressBar.color = isOverheating ? Color.red : new Color(1.0f, 0.5f, 0.0f);            

            // Only x is scaled, so a fullness of 0.5 draws the bar at half its width.
            this.ProgressBar.transform.localScale = new Vector3(fullness, 1.0f, 1.0f);
        }
    }
}
