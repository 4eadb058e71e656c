using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class RelicSlotSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Index into _relics of the shown relic. -1 means the none-equipped state.
        /// </summary>
        private int _index;
        private List<RelicInstance> _relics;

        public UISprite[] Arrows;
        public UISprite BackgroundSprite;
        public Color DefaultColor;

        public RelicSwitchingUI Parent;

        // Expected as a 2D sprite in this case
        public UI2DSprite RelicSprite;
        public bool Selected;
        public Color SelectedColor;
        public int Slot;

        /// <summary>
        /// SetRelicList must be called before UpdateWithRelic or IncrementRelicSelection, since
        /// both index this list.
        /// </summary>
        public void SetRelicList(List<RelicInstance> list)
        {
            this._relics = list;
        }

        public void SetSelected(bool val)
        {
            this.Selected = val;
            this.UpdateBackgroundColor();
            this.SetArrowVisibility();
        }

        public void UpdateWithRelic(RelicInstance ri)
        {
            if (ri == null)
            {
                this.RelicSprite.sprite2D = null;

                // We also need to reset our index because we're in 'none' state
                this._index = -1;
            }
            else
            {
                Relic r = ri.Relic;
                this.RelicSprite.sprite2D = SpriteCatalog.Instance.GetSprite(r.LargeIconName);
                this._index = this.FindIndexForRelic(r);
            }
        }

        /// <summary>
        /// The selection cycles through -1 (none) and 0..Count-1, skipping indices held by any
        /// active relic. With 3 relics and none in use, +1 from 2 lands on 3 and becomes none, and
        /// -1 from -1 lands on -2 and wraps to 2.
        /// </summary>
        public void IncrementRelicSelection(int inc)
        {
            // We need to cycle to the next thing which is a bit harder since we need
            // to skip the ones that currently are being used.
            List<int> usedIndices = this.GetUsedRelicIndices();

            int lookingAt = this._index + inc;
            while(usedIndices.Contains(lookingAt))
            {
                lookingAt += inc;
            }

            // Handle rollover
            if (lookingAt == this._relics.Count)
            {
                lookingAt = -1;

                // Update to the none equipped state
                this.UpdateWithRelic(null);
            }
            else if (lookingAt == -2)
            {
                // Called from getting us to -1, just wrap at -2 I guess
                lookingAt = this._relics.Count - 1;
                // From the last index, keep stepping by inc past any indices that are in use.
                while (usedIndices.Contains(lookingAt))
                {
                    lookingAt += inc;
                }
            }

            this._index = lookingAt;

            // Update the actual relic we are using for next level - don't do the sate if
            // we're already that state because we shouldn't do that extra upload that will never be used
            PersistentGameInfo info = PersistentGameInfo.Instance;
            // -1 unequips this slot by sending a null name with 0 coins spent.
            if (this._index == -1)
            {
                info.CallEquipRelic(this.Parent.Player.GetPlayerNumber(), this.Slot, null, 0);
            }
            else
            {
                RelicInstance ri = this._relics[this._index];
                // No equip call is made if the player already has this relic equipped.
                if (!this.Parent.Player.IsRelicEquipped(ri.RelicName))
                {
                    info.CallEquipRelic(this.Parent.Player.GetPlayerNumber(),
                            this.Slot, ri.RelicName, ri.CoinsSpent);
                }
            }
        }

        /// <summary>
        /// Indices in _relics of relics held in any active slot. Active relics missing from the
        /// list are left out.
        /// </summary>
        private List<int> GetUsedRelicIndices()
        {
            List<int> used = new List<int>();

            for (int i = 0; i < this.Parent.Player.ActiveRelics.Count; ++i)
            {
                RelicInstance ri = this.Parent.Player.ActiveRelics[i];
                if (ri != null)
                {
                    int idx = this.FindIndexForRelic(ri.Relic);
                    if (idx != -1)
                    {
                        used.Add(idx);
                    }
                }
            }

            return used;
        }

        /// <summary>
        /// Matches by name and returns -1 when the relic isn't in the list.
        /// </summary>
        private int FindIndexForRelic(Relic toFind)
        {
            for (int i = 0; i < this._relics.Count; ++i)
            {
                if (toFind.Name == this._relics[i].RelicName)
                {
                    return i;
                }
            }

            return -1;
        }

        void UpdateBackgroundColor()
        {
            this.BackgroundSprite.color = this.Selected ? this.SelectedColor : this.DefaultColor;
        }

        void SetArrowVisibility()
        {
            for (int i = 0; i < this.Arrows.Length; ++i)
            {
                this.Arrows[i].enabled = this.Selected;
            }
        }
    }
}
