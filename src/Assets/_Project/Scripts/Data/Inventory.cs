/*
 * Holds a player's items, coins and a list of at most two gun names, and keeps them in step across
 * a networked game. Each Call-prefixed method sends an RPC when the game is networked and
 * otherwise runs its local counterpart directly. The gun methods also push both gun slots to
 * PersistentGameInfo from the peer responsible for the object. Items are cloned from a catalog by
 * name, and their effects combine by running over a stat value in list order. Gun slots are
 * indexes into Guns, and those indexes are passed to Player.EquipGun.
 */
using System;
using System.Collections.Generic;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    [Serializable]
    public class Inventory : NetworkedComponent
    {
        public Player Player;

        public int Coins;
        /// <summary>
        /// Stays null until the first AddItem; ContainsItem, ClearItems and both stat methods treat
        /// null as an empty list.
        /// </summary>
        public List<Item> Items;
        public List<string> Guns;
        /// <summary>
        /// AddGun uses this to pick the slot it replaces, and RemoveGun resets it to 0.
        /// </summary>
        public int CurrentGunIndex;

        /// <summary>
        /// Matches by item Name, so type here is the catalog name, not a C# type.
        /// </summary>
        public bool ContainsItem(string type)
        {
            if (Items == null)
                return false;

            foreach (Item item in Items)
                if (item.Name == type)
                    return true;

            return false;
        }


        public void AddItem(string type)
        {
            // The catalog entry is cloned so each inventory owns its own instance, and
            // SetInventory links the clone back to this inventory.
            Item prefab = Catalog<Item>.GetEntryByName(type);

            Item newItem = prefab.Clone();

            if (Items == null)
            {
                Items = new List<Item>();
            }

            newItem.SetInventory(this);

            Items.Add(newItem);
        }

        public void ClearItems()
        {
            if (Items == null)
            {
                return;
            }
            Items.Clear();
        }
        public void CallConsumeItem(string toRemove)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                // The call is targeted at the owner of this network object rather than sent to
                // every peer.
                Rpc("ConsumeItem", NetworkObj.OwnerId, toRemove);
            }
            else
            {
                ConsumeItem(toRemove);
            }
        }

        [UncheckedRpc]
        public void ConsumeItem(string toRemove)
        {
            // Only the first item with that name is removed, so duplicates remain. An unknown name
            // is a no-op, and PersistentGameInfo is not told.
            int idx = Items.FindIndex(toCheck => toCheck.Name == toRemove);
            if (idx == -1)
            {
                return;
            }

            Items.RemoveAt(idx);
            PersistentGameInfo.Instance.CallRemoveItem(Player.GetPlayerNumber(), toRemove);
        }

        /// <summary>
        /// Each item receives the running value from the previous one, so the result chains every
        /// item's effect in list order. With no items, baseVal is returned unchanged.
        /// </summary>
        public float ModifyStat(float baseVal, EffectStatOptions stat)
        {
            if (Items == null)
                return baseVal;

            for (int i = 0; i < Items.Count; i++)
            {
                baseVal = Items[i].ApplyToStat(baseVal, stat);
            }
            return baseVal;
        }

        public float ModifyGunStat(float baseVal, GunType type, EffectStatOptions stat)
        {
            if (Items == null)
                return baseVal;

            for (int i = 0; i < Items.Count; i++)
            {
                baseVal = Items[i].ApplyToGunStat(baseVal, type, stat);
            }
            return baseVal;
        }

        /// <summary>
        /// The loop does not stop early: every item's ApplyOnDeath runs, and the result is true if
        /// at least one returned true.
        /// </summary>
        public bool ApplyItemsOnDeath()
        {
            bool effectApplied = false;

            for (int i = 0; i < Items.Count; i++)
            {
                bool customApplied = Items[i].ApplyOnDeath(Player);

                if (customApplied)
                    effectApplied = true;

            }
            return effectApplied;
        }



        public bool HasKeygun()
        {
            foreach (string gun in Guns)
            {
                if (gun == "keygun")
                    return true;
            }

            return false;
        }

        public void RemoveKeygun()
        {
            RemoveGun("keygun");
        }

        void Start()
        {
        }

        public GameObject GetGunPrefab(int idx)
        {
            GunCatalog gunCatalog = CatalogManager.Instance.GunCatalog;

            return gunCatalog.GetGunPrefab(Guns[idx]);
        }

        public string GetGunTypeForIndex(int idx)
        {
            return Guns[idx];
        }

        public bool HasGunAtIndex(int idx)
        {
            return idx < Guns.Count && Guns[idx] != null;
        }

        public void CallAddGun(string type)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                // Sent to all peers, so every copy of this inventory updates its gun list.
                Rpc("AddGun", SendOptions.All, type);
            }
            else
            {
                AddGun(type);
            }
        }

        [ServerRpc]
        public void AddGun(string type)
        {
            GunCatalog gunCatalog = CatalogManager.Instance.GunCatalog;

            // A gun already held is only re-equipped at its existing slot, and the list stays as
            // it was.
            if (Guns.Contains(type))
            {
                int idx = Guns.IndexOf(type);
                Player.EquipGun(idx);
            }
            else
            {
                // With a free slot, the new gun is appended and slot 1 is equipped.
                if (Guns.Count < 2)
                {
                    Guns.Add(type);
                    Player.EquipGun(1);
                }
                else
                {
                    // When both slots are full, the current slot is replaced unless it holds the
                    // keygun. In that case the other slot is used; for example, CurrentGunIndex 0
                    // holding "keygun" gives idx (0+1)%2 = 1.
                    int idx = CurrentGunIndex;
                    if (Guns[idx] == "keygun")
                    {
                        idx = (CurrentGunIndex + 1) % 2;
                    }
                    string oldGun = Guns[idx];
                    Guns[idx] = type;
                    Player.EquipGun(idx);
                    GunCatalogEntry entry = gunCatalog.GetEntry(oldGun);
                    string spawnType = entry.SpawnType;
                    // Only the responsible peer spawns the dropped gun, so an RPC that runs on
                    // every peer still yields one loot object.
                    if (NetworkManager.ResponsibleForObject(NetworkObj))
                    {
                        GameObject droppedGun = ScriptingUtils.SpawnLoot(spawnType, transform.position);
                        var loot = droppedGun.GetComponent<LootPickup>();
                        loot.CallSetLayerRecursively(gameObject.layer);
                        // The drop is sent to a point 0.33 units above the player's position.
                        loot.CallSetLootDestination(transform.position + new Vector3(0.0f, 0.33f, 0.0f), true);
                    }
                }
            }
            if (NetworkManager.ResponsibleForObject(NetworkObj))
            {
                UpdatePersistentInfo();
            }
        }

        public void CallRemoveGun(string type)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                Rpc("RemoveGun", SendOptions.All, type);
            }
            else
            {
                RemoveGun(type);
            }
            // Unlike AddGun, this push also runs on the server, not only on the peer responsible
            // for the object.
            if (NetworkManager.ResponsibleForObject(NetworkObj) || NetworkManager.IsServer)
            {
                UpdatePersistentInfo();
            }
        }

        public void UpdatePersistentInfo()
        {
            // A missing slot is sent as null, so one gun gives (gun, null).
            string gunOne = Guns.Count > 0 ? Guns[0] : null;
            string gunTwo = Guns.Count > 1 ? Guns[1] : null;

            PersistentGameInfo.Instance.CallUpdateGuns(Player.GetPlayerNumber(), gunOne, gunTwo);
        }

        [UncheckedRpc]
        private void RemoveGun(string type)
        {
            if (Guns.Contains(type))
            {
                // Removal shifts later guns down, so selection resets to slot 0. For example,
                // removing "pistol" from ["pistol","keygun"] leaves ["keygun"] and equips index 0.
                Guns.Remove(type);
                CurrentGunIndex = 0;
                Player.EquipGun(CurrentGunIndex);
            }
        }
    }
}
