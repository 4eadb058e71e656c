/*
 * Lets one player choose which relic fills each active relic slot. The horizontal axis moves
 * between slots and the vertical axis cycles the relic in the selected slot. SetVisible(true)
 * snapshots the player's relic collection, hands it to every slot, selects slot 0 and pauses the
 * player; SetVisible(false) undoes this according to the game type. While visible, Update polls
 * the player's device each frame and runs, in order, the slot change, relic change and upgrade
 * checks, a local-multiplayer refresh and finally the close check. Re-arming flags keep a held
 * stick or button from firing more than once.
 */
using System.Collections.Generic;

namespace Alsatix.Monocles
{
    using UnityEngine;

    public class RelicSwitchingUI : MonoBehaviour
    {
        public GameObject Root;

        public GameObject ButtonIndicator;

        public GameObject UpgradeButtonIndicator;

        public RelicInfoPanel CurrentRelicInfo;

        /// <summary>
        /// Slot i shows Player.ActiveRelics[i], so the player must have at least as many active
        /// relics as there are slots.
        /// </summary>
        public RelicSlotSwitcher[] Slots;

        /// <summary>
        /// Index into Slots of the highlighted slot; the info panel shows the relic at this index.
        /// </summary>
        public int CurrentIdx;

        public Player Player;

        public bool Visible;

        /// <summary>
        /// Snapshot taken when the UI opens and shared by every slot as the list it cycles through.
        /// </summary>
        List<RelicInstance> _allRelics;

        /// <summary>
        /// Set false after a vertical step and true again only once the stick is back within 0.1 of
        /// centre, so a held stick gives one step rather than one per frame.
        /// </summary>
        bool _canChange;

        /// <summary>
        /// Blocks closing until Action1 has been released, so the press that opened the UI does not
        /// also close it.
        /// </summary>
        bool _canClose;

        /// <summary>
        /// Same re-arming scheme as _canChange, used for horizontal slot movement.
        /// </summary>
        bool _canShift;

        bool _canUpgrade;

        /// <summary>
        /// Expects relics to hold at least Slots.Length entries, including one at CurrentIdx; does
        /// nothing while hidden.
        /// </summary>
        public void RefreshRelics(RelicInstance[] relics)
        {
            if (!Visible)
            {
                return;
            }

            for (int i = 0; i < Slots.Length; ++i)
            {
                Slots[i].UpdateWithRelic(relics[i]);
            }

            CurrentRelicInfo.UpdateWithRelic(relics[CurrentIdx]);
        }

        public void SetVisible(bool val)
        {
            Visible = val;
            Root.SetActive(val);
            ButtonIndicator.SetActive(val);

            if (val)
            {
                // Must come before InitSlots, which hands this list to each slot.
                _allRelics = PlayerRelicCollection.Instance.GetRelics();
                InitSlots();
                SelectSlot(0);
                Player.Paused = true;
            }
            else
            {
                UpgradeButtonIndicator.SetActive(false);

                switch (PersistentGameInfo.Instance.GameType)
                {
                    case GameType.LocalMP:
                        HandleLocalClose();
                        break;
                    case GameType.NetworkMP:
                        HandleNetworkClose();
                        break;
                }
            }

            // Opening arms slot movement at once; closing disarms it.
            _canShift = val;

            switch (PersistentGameInfo.Instance.GameType)
            {
                case GameType.LocalMP:
                    // If the Action1 press that opened the UI is still registered this frame,
                    // closing waits until CheckForClose sees it released.
                    _canClose = !Player.Device.Action1.WasPressed;
                    break;
                case GameType.NetworkMP:
                    // In networked play Action1 must always be released before a press can close.
                    _canClose = false;
                    break;
            }
            _canUpgrade = true;
        }

        void HandleLocalClose()
        {
            CurrentRelicInfo.UpdateWithRelic(null);
        }

        /// <summary>
        /// Reverses RelicUITrigger.ShowForNetworkPlayer: it unfreezes and unpauses the player and
        /// shows the prompt of the zone they stand in again.
        /// </summary>
        void HandleNetworkClose()
        {
            if (Player == null)
            {
                return;
            }

            Player.CallFreezePlayer(false);
            Player.Paused = false;

            if (Player.CurrentInteractionZone != null)
            {
                Player.CurrentInteractionZone.SetPromptVisible(true);
            }
        }

        void InitSlots()
        {
            for (int i = 0; i < Slots.Length; ++i)
            {
                RelicInstance relic = Player.ActiveRelics[i];
                Slots[i].Slot = i;
                Slots[i].SetRelicList(_allRelics);
                Slots[i].UpdateWithRelic(relic);
            }
        }

        void SelectSlot(int idx)
        {
            for (int i = 0; i < Slots.Length; ++i)
            {
                Slots[i].SetSelected(i == idx);
            }

            CurrentIdx = idx;
            var activeRelic = Player.ActiveRelics[CurrentIdx];
            CurrentRelicInfo.UpdateWithRelic(activeRelic);
        }

        /// <summary>
        /// Wraps around both ends. With 3 slots, index 2 plus 1 gives 3, which % 3 turns into 0;
        /// index 0 minus 1 gives -1, which one pass of the loop turns into 2.
        /// </summary>
        void IncrementCurrentSelection(int inc)
        {
            int newIdx = CurrentIdx + inc;

            if (newIdx >= Slots.Length)
            {
                newIdx %= Slots.Length;
            }
            while (newIdx < 0)
            {
                newIdx += Slots.Length;
            }

            SelectSlot(newIdx);
        }

        void Update()
        {
            if (!Visible)
            {
                return;
            }

            if (PersistentGameInfo.Instance.GameType == GameType.NetworkMP)
            {
                UpdateScaleForOrientation();
            }

            // Input comes from the owning player's device, not from the globally active device.
            InControl.InputDevice device = Player.GetDevice();
            CheckForSlotChange(device);
            CheckForRelicChange(device);
            CheckForUpgrade(device);

            // In local multiplayer the slots and the panel are redrawn from the player's active
            // relics every frame; other game types skip this.
            UpdateIfNeeded();

            // Checked last because closing hides the UI, and the other checks for this frame
            // should run while it is still open.
            CheckForClose(device);
        }

        void UpdateIfNeeded()
        {
            GameType gameType = PersistentGameInfo.Instance.GameType;
            switch (gameType)
            {
                case GameType.LocalMP:
                    RefreshRelics(Player.ActiveRelics.ToArray());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A stick beyond 0.4 or a D-pad press steps the current slot's relic by one, with up
        /// checked before down. A D-pad step re-arms in the same frame while the stick rests near
        /// centre.
        /// </summary>
        void CheckForRelicChange(InControl.InputDevice device)
        {
            var stickY = device.LeftStickY;

            if (_canChange)
            {
                if (stickY.Value > 0.4f || device.DPadUp.WasPressed)
                {
                    Slots[CurrentIdx].IncrementRelicSelection(1);
                    _canChange = false;
                }
            }

            if (_canChange)
            {
                if (stickY.Value < -0.4f || device.DPadDown.WasPressed)
                {
                    Slots[CurrentIdx].IncrementRelicSelection(-1);
                    _canChange = false;
                }
            }

            if (Mathf.Abs(stickY) < 0.1f)
            {
                _canChange = true;
            }
        }

        /// <summary>
        /// Same scheme on the X axis, moving the selected slot right or left through
        /// IncrementCurrentSelection.
        /// </summary>
        void CheckForSlotChange(InControl.InputDevice device)
        {
            var stickX = device.LeftStickX;

            if (_canShift)
            {
                if (stickX.Value > 0.4f || device.DPadRight.WasPressed)
                {
                    IncrementCurrentSelection(1);
                    _canShift = false;
                }
            }

            if (_canShift)
            {
                if (stickX.Value < -0.4f || device.DPadLeft.WasPressed)
                {
                    IncrementCurrentSelection(-1);
                    _canShift = false;
                }
            }

            if (Mathf.Abs(stickX) < 0.1f)
            {
                _canShift = true;
            }
        }

        /// <summary>
        /// An Action4 press upgrades the relic shown in the info panel, on behalf of this player.
        /// </summary>
        void CheckForUpgrade(InControl.InputDevice device)
        {
            if (device.Action4.WasReleased)
            {
                _canUpgrade = true;
            }

            if (_canUpgrade && device.Action4.WasPressed)
            {
                CurrentRelicInfo.UpgradeCurrentRelic(Player);
            }
        }

        /// <summary>
        /// Releasing Action1 arms closing; a later press then hides the UI.
        /// </summary>
        void CheckForClose(InControl.InputDevice device)
        {
            if (device.Action1.WasReleased)
            {
                _canClose = true;
            }

            if (_canClose && device.Action1.WasPressed)
            {
                SetVisible(false);
            }
        }

        /// <summary>
        /// Copies only the player's x scale onto this object and leaves y and z unchanged; it runs
        /// only in networked play and only while this object is itself active.
        /// </summary>
        void UpdateScaleForOrientation()
        {
            if (gameObject.activeSelf)
            {
                var origLocalScale = Player.transform.localScale;
                var scaledLocalScale = transform.localScale;
                scaledLocalScale.x = origLocalScale.x;
                transform.localScale = scaledLocalScale;
            }
        }
    }
}
