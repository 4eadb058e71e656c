/*
 * Drives one player's heads-up display every frame from the Player given to SetPlayer, which also
 * hands that player to every overheat indicator. Until a player is set, Update returns at once, so
 * bars and labels keep whatever they last showed. Each frame it refreshes the respawn text, the
 * health, dash and combo bars, the two gun slots, the coin count and the relic icons. The bars
 * ease toward their targets through CalculateScale rather than snapping. SetVisible,
 * ShowPressStart, HidePressStart and SetCharacter share the press-start prompt, which SetCharacter
 * hides once it finds a head icon.
 */
using Auditory;
using Alsatix.Monocles;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class PlayerHUD: MonoBehaviour
    {
        public AnimationCurve HueCurve;

        public GameObject MainRoot;
        public GameObject PressStartRoot;
        public UI2DSprite PlayerHeadIcon;

        /// <summary>
        /// Serialized so the inspector can fill HeadSpriteInfo; name is compared with the prefab
        /// name in SetCharacter, and Colors holds one palette texture per colour set index.
        /// </summary>
        [Serializable]
        public class PlayerHeadInfo
        {
            public string name;
            public Sprite sprite;
            public Texture2D[] Colors;
        }

        public List<PlayerHeadInfo> HeadSpriteInfo;

        public UILabel CoinLabel;
        public UISprite ComboBarSprite;
        public UILabel ComboLevelLabel;
        public UISprite DashBarSprite;
        public UILabel DebugLabel;
        public UISprite GunSprite01;
        public UISprite GunSprite02;
        public UISprite HealthBarSprite;
        public UI2DSprite[] Relics;
        public UILabel RespawnLabel;

        public UILabel PlayerNameLabel;

        public Player Player;
        public OverheatUI[] OverheatIndicators;

        public void SetPlayer(Player p)
        {
            this.Player = p;

            foreach(OverheatUI overheat in this.OverheatIndicators)
            {
                overheat.Player = p;
            }
        }

        /// <summary>
        /// A null name becomes an empty label instead of being handed to the label.
        /// </summary>
        public void SetName(string playerName)
        {
            if (playerName == null)
            {
                this.PlayerNameLabel.text = String.Empty;
                return;
            }

            this.PlayerNameLabel.text = playerName;
        }

        /// <summary>
        /// Both roots follow the same flag, so showing the HUD also brings the press-start prompt
        /// back.
        /// </summary>
        public void SetVisible(bool val)
        {
            this.MainRoot.SetActive(val);
            this.PressStartRoot.SetActive(val);
        }

        public void ShowPressStart()
        {
            this.PressStartRoot.SetActive(true);
        }

        public void HidePressStart()
        {
            this.PressStartRoot.SetActive(false);
        }

        /// <summary>
        /// Takes the first HeadSpriteInfo entry whose name equals prefabName; with no match it
        /// returns without touching the icon or the prompt.
        /// </summary>
        public void SetCharacter(string prefabName, int colorSetIdx)
        {
            PlayerHeadInfo match = null;
            foreach(PlayerHeadInfo headInfo in HeadSpriteInfo)
            {
                if (headInfo.name == prefabName)
                {
                    match = headInfo;
                    break;
                }
            }

            if (match == null)
            {
                return;
            }

            this.PlayerHeadIcon.sprite2D = match.sprite;
            // The colour set index picks the palette texture bound to the icon material's
            // _PaletteImage property, so it has to be within that entry's Colors array.
            this.PlayerHeadIcon.material.SetTexture("_PaletteImage", match.Colors[colorSetIdx]);

            // Icon is set let's remove the 'press start message'
            this.PressStartRoot.SetActive(false);
        }

        void Update()
        {
            if (this.Player == null)
            {
                return;
            }

            // Update everything
            this.UpdateRespawn();
            this.UpdateHealthBar();
            this.UpdateDashBar();
            this.UpdateComboInfo();
            this.UpdateGuns();
            this.UpdateCoins();
            this.UpdateRelics();

            // DebugLabel is optional; when assigned it shows the player's raw _left and _right
            // values.
            if (this.DebugLabel != null)
            {
                this.DebugLabel.text = string.Format("values: {0} {1}",
                    this.Player._left, this.Player._right);
            }
        }

        void UpdateCoins()
        {
            this.CoinLabel.text = this.Player.Inventory.Coins.ToString();
        }

        /// <summary>
        /// The label is enabled or disabled only when the dead state changes; while dead its text
        /// is set to DECEASED every frame.
        /// </summary>
        void UpdateRespawn()
        {
            if (this.Player.IsDead)
            {
                if (!this.RespawnLabel.enabled)
                {
                    this.RespawnLabel.enabled = true;
                }
                this.RespawnLabel.text = "DECEASED";
            } else if (this.RespawnLabel.enabled)
            {
                this.RespawnLabel.enabled = false;
            }
        }

        void UpdateComboInfo()
        {
            float perc = this.Player.GetComboBarPercentage();
            this.ComboBarSprite.transform.localScale = this.CalculateScale(this.ComboBarSprite, perc, true);

            // Show the correct combo level
            int level = this.Player.GetComboLevel();
            String word = level.ToString();

            // At the top level the number is replaced by MAX, e.g. level 3 with MaxComboLevel 3
            // shows MAX.
            if (level == this.Player.MaxComboLevel)
            {
                word = "MAX";
            }
            this.ComboLevelLabel.text = word;
        }

        void UpdateDashBar()
        {
            float perc = this.Player.GetDashRechargePercentage();
            this.DashBarSprite.transform.localScale = this.CalculateScale(this.DashBarSprite, perc, true);
        }

        void UpdateHealthBar()
        {
            Destroyable destroyable = this.Player.GetComponent<Destroyable>();
            // Current HP over max HP gives the bar width, e.g. 30 of 120 HP gives 0.25.
            float fullness = ((float)destroyable.CurrentHP) / ((float)destroyable.GetMaxHP());
            // Health passes jumpToLower as false, so it eases both down and up, unlike the dash
            // and combo bars.
            this.HealthBarSprite.transform.localScale = this.CalculateScale(this.HealthBarSprite, fullness, false);

            // Set the color too!
            float hue = 157 * this.HueCurve.Evaluate(fullness);
            // The hue is 157 times the HueCurve value at this fullness, so the curve shapes how
            // the colour shifts as health drops; saturation and value stay at 1.
            this.HealthBarSprite.color = HSVColor.HSVToRGB(hue, 1.0f, 1.0f);
        }

        /// <summary>
        /// Moves x 10% of the way toward perc on each call, e.g. from 0.2 toward 1.0 gives 0.28,
        /// then 0.352 on the next frame; with jumpToLower set, a drop snaps straight to the target
        /// instead.
        /// </summary>
        private Vector3 CalculateScale(UISprite sprite, float perc, bool jumpToLower)
        {
            Vector3 target = new Vector3(perc, 1.0f, 1.0f);
            Vector3 start = sprite.transform.localScale;

            Vector3 result = Vector3.Lerp(start, target, 0.1f);

            // Check where we're already on the 'lower' side of the equation, so we don't ease on the lower values
            if (jumpToLower && start.x > target.x)
            {
                result = target;
            }

            return result;
        }

        /// <summary>
        /// Only the first two inventory guns are displayed, and their sprite names come from the
        /// Gun component on each gun prefab.
        /// </summary>
        void UpdateGuns()
        {
            if (this.Player.Inventory.Guns.Count == 0)
            {
                // With no guns both slots are hidden.
                this.UpdateGun(this.GunSprite01, null, false);
                this.UpdateGun(this.GunSprite02, null, false);
            }
            // Only show the one!
            else if (this.Player.Inventory.Guns.Count == 1)
            {
                GameObject gunPrefab = this.Player.Inventory.GetGunPrefab(0);
                Gun g = gunPrefab.GetComponent<Gun>();
                // We always tag the first one option as being selected (which it is)

                this.UpdateGun(this.GunSprite01, g, true);
                this.UpdateGun(this.GunSprite02, null, false);
            }
            else
            {
                GameObject gunPrefab = this.Player.Inventory.GetGunPrefab(0);
                Gun g = gunPrefab.GetComponent<Gun>();
                // With two or more guns each slot is drawn as selected only when CurrentGunIndex
                // points at it.
                this.UpdateGun(this.GunSprite01, g, this.Player.Inventory.CurrentGunIndex == 0);

                gunPrefab = this.Player.Inventory.GetGunPrefab(1);
                g = gunPrefab.GetComponent<Gun>();
                this.UpdateGun(this.GunSprite02, g, this.Player.Inventory.CurrentGunIndex == 1);
            }
        }

        /// <summary>
        /// A null gun hides the slot; otherwise the selected or unselected sprite name is chosen
        /// and the widget is resized to its atlas sprite.
        /// </summary>
        void UpdateGun(UISprite sprite, Gun gun, bool isActive)
        {
            if (gun == null)
            {
                // Only show if we have something
                sprite.enabled = false;
                return;
            }

            // We want to show the gun, and what it should be currently
            sprite.enabled = true;
            sprite.spriteName = isActive ? gun.SelectedSprite : gun.UnselectedSprite;

            // We also want to update the size so that it's 100% corret (9 sliced version doesn't look good)
            UISpriteData spriteData = sprite.GetAtlasSprite();

            // Size includes padding, e.g. a 30-pixel-wide sprite with 2 pixels of padding on each
            // side becomes 34 wide.
            sprite.width = spriteData.width + spriteData.paddingLeft + spriteData.paddingRight;
            sprite.height = spriteData.height + spriteData.paddingTop + spriteData.paddingBottom;
        }

        /// <summary>
        /// Relic slot i shows the icon of ActiveRelics[i]; slots past the end of that list, or
        /// holding null, are cleared.
        /// </summary>
        void UpdateRelics()
        {
            for (int i = 0; i < this.Relics.Length; ++i)
            {
                // Get the current one, make it into a sprite
                RelicInstance ri = null;
                if (i < this.Player.ActiveRelics.Count)
                {
                    ri = this.Player.ActiveRelics[i];
                }

                if (ri == null)
                {
                    this.Relics[i].sprite2D = null;
                }
                else
                {
                    // The small icon is looked up in SpriteCatalog by the relic's IconName.
                    this.Relics[i].sprite2D = SpriteCatalog.Instance.GetSprite(ri.Relic.IconName);
                }
            }
        }
    }
}
