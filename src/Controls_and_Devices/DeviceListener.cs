/*
 * Lets an input device that no player holds join a game already in progress. Each frame, provided
 * at least one "player"-tagged object exists, Update takes the devices not bound to a
 * PersistentGameInfo player. For every such device whose any-button was just pressed,
 * AddPlayerIfAble claims an open slot and binds the device, and CreatePlayer spawns the character
 * near the camera on a free, traversable spot. Afterwards, empty HUD slots show a press-start
 * prompt, one per spare device. The device lists are cached and rebuilt only when the device count
 * changes or _changed is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class DeviceListener : MonoBehaviour
    {
        private List<InputDevice> _allDevices;
        /// <summary>
        /// When true, the next GetFilteredDevices call rebuilds _filteredDevices from _allDevices.
        /// It is set on the first capture, when the device count changes, and by
        /// ReturnDeviceToPool.
        /// </summary>
        private bool _changed;
        private List<InputDevice> _filteredDevices;

        public List<string> CharacterPrefabNames;

        private void Update()
        {
            var players = BetterTags.TagSystem.AllGameObjectsForTag("player");
            if (players.Count == 0)
            {
                return;
            }

            var newPlayerDevices = GetFilteredDevices();
            // newPlayerDevices is the same list object as _filteredDevices. Removing a joined
            // device shrinks it during the loop, and walking backwards keeps the indices not yet
            // visited valid. The removal also lowers the spare count that
            // ShowPressStartForRemaining reads.
            for (var idx = newPlayerDevices.Count - 1; idx >= 0; --idx)
            {
                var device = newPlayerDevices[idx];
                var btn = device.AnyButton;
                // Devices with no any-button control, or whose any-button target is Button19,
                // cannot trigger a join.
                if (btn == null || btn.Target == InputControlType.Button19)
                {
                    continue;
                }

                if (btn.WasPressed)
                {
                    var added = AddPlayerIfAble(device, players);
                    if (added)
                    {
                        newPlayerDevices.Remove(device);
                    }
                }
            }

            ShowPressStartForRemaining();
        }

        /// <summary>
        /// Reads _filteredDevices as left by GetFilteredDevices and the join loop earlier in the
        /// same Update. A slot counts as empty when it is past the end of Players or its entry is
        /// null, and occupied slots are left alone. Example: slots 1 and 3 are empty and one device
        /// is spare, so slot 1 shows press start and slot 3 shows nothing.
        /// </summary>
        private void ShowPressStartForRemaining()
        {
            var remaining = _filteredDevices.Count;
            var infos = PersistentGameInfo.Instance.Players;
            var go = BetterTags.TagSystem.GameObjectForTag("hud");
            if (go == null)
            {
                return;
            }

            var hud = go.GetComponent<InGameHUD>();
            var remainingCount = 0;
            for (var idx = 0; idx < 4; ++idx)
            {
                if (idx >= infos.Count || infos[idx] == null)
                {
                    if (remainingCount < remaining)
                    {
                        hud.ShowPressStartAtIndex(idx);
                        ++remainingCount;
                    }
                    else
                    {
                        hud.ShowNothingAtIndex(idx);
                    }
                }
            }
        }

        private List<InputDevice> GetFilteredDevices()
        {
            if (_allDevices == null)
            {
                _allDevices = new List<InputDevice>(InputManager.Devices);
                _changed = true;
            }
            else if (_allDevices.Count != InputManager.Devices.Count)
            {
                _allDevices.Clear();
                _allDevices.AddRange(InputManager.Devices);
                _changed = true;
            }

            // Distinct drops duplicate references to the same device. Player-held devices are
            // removed on every call, even when no rebuild happens, so a device bound this frame
            // leaves the pool at once.
            if (_changed)
            {
                _filteredDevices = _allDevices.Distinct().ToList();
            }

            var infos = PersistentGameInfo.Instance.Players;
            foreach (var pi in infos)
            {
                if (pi != null)
                {
                    _filteredDevices.Remove(pi.Device);
                }
            }

            _changed = false;
            return _filteredDevices;
        }

        /// <summary>
        /// Returns false with no side effects when four players are active. The call order matters:
        /// CallAddUserAtIndex must create the slot before CallSetPlayerInfo and the Device
        /// assignment index Players[slotIdx]. CreatePlayer then reads PrefabToUse and ColorsToUse
        /// from that same entry. CharacterPrefabNames needs an element at slotIdx.
        /// </summary>
        private bool AddPlayerIfAble(InputDevice device, List<GameObject> players)
        {
            var info = PersistentGameInfo.Instance;
            if (info.GetActivePlayerCount() == 4)
            {
                return false;
            }

            var slotIdx = info.FindOpenPlayerIndex();
            info.CallAddUserAtIndex(string.Empty, 0, slotIdx);
            info.CallSetPlayerInfo(slotIdx, CharacterPrefabNames[slotIdx], slotIdx);
            info.Players[slotIdx].Device = device;
            info.CallIncrementLives(2);
            CreatePlayer(slotIdx, device);
            return true;
        }

        private void CreatePlayer(int idx, InputDevice device)
        {
            var hud = BetterTags.TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
            var cam = BetterTags.TagSystem.GameObjectForTag("camera").GetComponent<MultiplayerCamera>();

            var pInfo = PersistentGameInfo.Instance.Players[idx];
            var prefab = CatalogManager.Instance.CharacterCatalog.FindPrefab(pInfo.PrefabToUse);
            // Spawning starts from the camera's x and y with z forced to 0.
            var baseSpawnLoc = new Vector3(cam.transform.position.x, cam.transform.position.y, 0);
            var spawnLoc = FindSpawnLocation(hud.ActiveLayer, baseSpawnLoc);

            var player = UnityEngine.Object.Instantiate(prefab, spawnLoc, Quaternion.identity);

            var playerComp = player.GetComponent<Player>();
            playerComp.Device = device;
            playerComp.CallSetPlayerNumber(idx, pInfo.ColorsToUse);
            playerComp.TransitionTo((ZoneLayer)hud.ActiveLayer, spawnLoc);
            cam.AddPlayer(playerComp, false);
        }

        /// <summary>
        /// The layer number serves both as a physics layer (the 1 &lt;&lt; layer mask) and as the
        /// map layer index. The first test uses radius 0.6, and each retry uses 0.75 at a random
        /// point within 6 units of basePos. It keeps retrying until a point is clear of colliders
        /// and its truncated x,y tile is traversable.
        /// </summary>
        private Vector3 FindSpawnLocation(int layer, Vector3 basePos)
        {
            var zone = BetterTags.TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>();
            var map = zone.GetMapForLayer(layer);
            var loc = basePos;
            var isCollided = Physics.CheckSphere(loc, 0.6f, 1 << layer);
            var isUntraversable = !map.IsTraversable((int)loc.x, (int)loc.y);
            while (isCollided || isUntraversable)
            {
                loc = basePos + (Vector3)UnityEngine.Random.insideUnitCircle * 6;
                isCollided = Physics.CheckSphere(loc, 0.75f, 1 << layer);
                isUntraversable = !map.IsTraversable((int)loc.x, (int)loc.y);
            }

            return loc;
        }

        /// <summary>
        /// Only flags a rebuild. A device that no player entry holds any more then shows up in the
        /// pool again on the next GetFilteredDevices call.
        /// </summary>
        public void ReturnDeviceToPool(InputDevice toReturn)
        {
            _changed = true;
        }
    }
}
