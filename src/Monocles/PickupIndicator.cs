using System;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class PickupIndicator : MonoBehaviour
    {
        /// <summary>
        /// Type key of what is currently shown. It lets repeated Show calls for the same type skip
        /// the refresh while visible.
        /// </summary>
        private string _currentValue;
        private bool _visible;

        public GameObject ButtonIndicator;
        public GameObject Player;
        public GameObject Root;
        public UILabel WeaponNameLabel;

        /// <summary>
        /// Loot types other than Gun, Item and Relic are ignored and leave the current state
        /// unchanged.
        /// </summary>
        public void Show(LootPickup lp)
        {
            switch (lp.LootInfo.LootType)
            {
                case LootType.Gun:
                    this.ShowForGun(lp);
                    break;
                case LootType.Item:
                    this.ShowForItem(lp);
                    break;
                case LootType.Relic:
                    this.ShowForRelic(lp);
                    break;
            }
        }

        /// <summary>
        /// Only the type key is compared. Two pickups with the same ItemType but different visible
        /// names won't refresh the label while it is visible.
        /// </summary>
        void ShowForItem(LootPickup lp)
        {
            string type = lp.LootInfo.ItemType;

            // We don't need to update if already visible and the same
            if (this._visible && type == this._currentValue)
            {
                return;
            }

            // Otherwise we want to update our state
            this._visible = true;
            this._currentValue = type;
            this.WeaponNameLabel.text = lp.LootInfo.VisibleName.ToUpperInvariant();

            this.Root.SetActive(true);
            this.ButtonIndicator.SetActive(true);
        }

        void ShowForGun(LootPickup lp)
        {
            string type = lp.LootInfo.GunType;

            // We don't need to update if already visible and the same
            if (this._visible && type == this._currentValue)
            {
                return;
            }

            // Otherwise we want to update our state
            this._visible = true;
            this._currentValue = type;

            this.WeaponNameLabel.text = lp.LootInfo.VisibleName.ToUpperInvariant();

            this.Root.SetActive(true);
            this.ButtonIndicator.SetActive(true);
        }

        void ShowForRelic(LootPickup lp)
        {
            string type = lp.LootInfo.ItemType;
            // We don't need to update if already visible and the same
            if (this._visible && type == this._currentValue)
            {
                return;
            }

            // Otherwise we want to update our state
            this._visible = true;
            this._currentValue = type;
            this.WeaponNameLabel.text = lp.LootInfo.VisibleName.ToUpperInvariant();

            this.Root.SetActive(true);
            this.ButtonIndicator.SetActive(true);
        }

        /// <summary>
        /// This is a no-op unless something is shown, so calling it every frame costs nothing
        /// extra.
        /// </summary>
        public void Hide()
        {
            if (!this._visible)
            {
                return;
            }

            this._visible = false;
            this.Root.SetActive(false);
            this.ButtonIndicator.SetActive(false);
        }

        void Update()
        {
            if (this.Root.activeSelf)
            {
                Vector3 playerScale = Player.transform.localScale;

                // We need to flip only our scale to match how the player is facing, but
                // the scale changes with the player's scale so we need to reset first
                Vector3 selfScale = this.transform.localScale;
                // Copies the player's x scale including its magnitude, not just its sign.
                selfScale.x = playerScale.x;
                this.transform.localScale = selfScale;

                // We also need to modify where we are by the difference in scale. This is
                // because that sprite takes up room whether it's facing left or not so there's no
                // way to 'move' it in the opposite direction without accounting for the x
                Vector3 localPos = this.transform.localPosition;
                // Mirrors the offset to the facing side. With localPos.x 0.5, a player at scale x
                // -1 gives -0.5 and one at scale x 1 gives 0.5.
                localPos.x = Mathf.Abs(localPos.x) * Mathf.Sign(selfScale.x);
                this.transform.localPosition = localPos;
            }
        }
    }
}
