using UnityEngine;

namespace Alsatix.Monocles
{
    public class RelicInfoPanel : MonoBehaviour
    {
        private RelicInstance _currentRelic;
        public GameObject BuyButtonIndicator;
        public UILabel BuyLabel;

        public UI2DSprite CoinSprite;
        public UILabel RelicDescription;
        public UILabel RelicLevel;
        public UILabel RelicName;
        public UI2DSprite RelicSprite;
        public UILabel UpgradeCost;
        public UILabel UpgradeLevelInfo;

        /// <summary>
        /// Upgrades only when a relic is shown, it isn't at max level, and the player can afford
        /// the next level.
        /// </summary>
        public void UpgradeCurrentRelic(Player player)
        {
            // Doesn't exist? Can't do anything!
            if (this._currentRelic == null || this._currentRelic.IsMaxLevel())
            {
                return;
            }

            // Let's make sure we have enough coins!
            int currentLevel = this._currentRelic.GetCurrentLevel();
            Relic relic = this._currentRelic.GetRelic();
            // LevelCosts is cumulative, so the price is the difference. With LevelCosts {0, 100,
            // 250}, going from level 1 to 2 costs 150.
            int cost = relic.LevelCosts[currentLevel + 1] - relic.LevelCosts[currentLevel];

            // Nope, ouch!
            if (player.Inventory.Coins < cost)
            {
                return;
            }

            // Deduct the coins, and upgrade the actual relic on the players record
            player.CallAddCoins(-cost, true);
            RelicInstance upgradeRi = PlayerRelicCollection.Instance.UpgradeRelic(relic.Name);

            // Save which one changed
            int idx = 0;
            for (int i = 0; i < player.ActiveRelics.Count; ++i)
            {
                RelicInstance comparison = player.ActiveRelics[i];
                if (comparison != null && comparison.RelicName == upgradeRi.RelicName)
                {
                    idx = i;
                    break;
                }
            }

            // Save the record so the relics actually function in game.
            PersistentGameInfo.Instance.CallEquipRelic(player.GetPlayerNumber(), idx, upgradeRi.RelicName, upgradeRi.CoinsSpent);
        }

        public void UpdateWithRelic(RelicInstance ri)
        {
            this._currentRelic = ri;

            if (ri == null)
            {
                this.RelicSprite.sprite2D = null;
                this.RelicName.text = string.Empty;
                this.RelicDescription.text = string.Empty;
                this.RelicLevel.text = string.Empty;
            }
            else
            {
                Relic relic = ri.Relic;
                this.RelicSprite.sprite2D = SpriteCatalog.Instance.GetSprite(relic.LargeIconName);
                this.RelicName.text = relic.VisibleName;
                this.RelicDescription.text = relic.Description;
                // Levels are zero-based internally, so level 0 displays as "Lv 1".
                this.RelicLevel.text = string.Format("Lv {0}", ri.GetCurrentLevel() + 1);
            }

            // Now handle buiness about if we are upgrading
            this.UpdateUpgradeInfo(ri);
        }

        /// <summary>
        /// Three states: no relic hides every upgrade element, max level shows only "Max Level!",
        /// and otherwise the next cost and the buy prompt are shown.
        /// </summary>
        void UpdateUpgradeInfo(RelicInstance ri)
        {
            // Not active! Don't show things
            if (ri == null)
            {
                this.UpgradeLevelInfo.enabled = false;
                this.UpgradeCost.enabled = false;
                this.BuyLabel.enabled = false;
                this.CoinSprite.enabled = false;
                this.BuyButtonIndicator.SetActive(false);

                return;
            }

            // Max level, can't buy more stuff
            if (ri.IsMaxLevel())
            {
                this.UpgradeLevelInfo.enabled = true;
                this.UpgradeLevelInfo.text = "Max Level!";

                this.UpgradeCost.enabled = false;
                this.BuyLabel.enabled = false;
                this.CoinSprite.enabled = false;
                this.BuyButtonIndicator.SetActive(false);

                return;
            }

            // Otherwise, we want to show the cost of the next level and allow that to happen.
            int currentLevel = ri.GetCurrentLevel();
            // For example, level 0 shows "Level 1 -> 2".
            this.UpgradeLevelInfo.text = string.Format("Level {0} -> {1}", currentLevel + 1, currentLevel + 2);

            // Update the cost too - it's exclusive via subtraction, so we calc the diff
            Relic relic = ri.GetRelic();
            int cost = relic.LevelCosts[currentLevel + 1] - relic.LevelCosts[currentLevel];
            this.UpgradeCost.text = cost.ToString();

            // Ensure they're active in case they were disabled
            this.UpgradeLevelInfo.enabled = true;
            this.UpgradeCost.enabled = true;
            this.BuyLabel.enabled = true;
            this.CoinSprite.enabled = true;
            this.BuyButtonIndicator.SetActive(true);
        }
    }
}
