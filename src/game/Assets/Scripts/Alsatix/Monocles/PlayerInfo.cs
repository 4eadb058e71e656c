/*
 * Holds one player's state: device, network id, chosen prefab and color, health, tallies and
 * loadout. Reset zeroes the tallies and coins and restores the loadout to one revolver with every
 * other slot empty, leaving name, device, color and health as they are.
 */
using System.Collections.Generic;
using System;
using InControl;
using Alsatix.Monocles;

namespace Alsatix.Monocles
{
    [Serializable]
    public class PlayerInfo
    {
        public int CoinBalance;

        public int ColorsToUse;
        public int CurrentLevelCoins; // Reset this at the end of the stage.

        // Done at end of level
        public int Deaths;
        public InputDevice Device;
        public int Health;

        public int Kills;
        public string Name;
        public ulong NetPlayer;
        public string PrefabToUse;

        /// <summary>
        /// Serialization skips this field; it starts as three empty relic slots.
        /// </summary>
        [NonSerialized]
        public RelicInstance[] EquippedRelics = new RelicInstance[3];

        public string[] Guns = new string[2] {"revolver", null};

        public List<string> Items = new List<string>();

        public void Reset()
        {
            Deaths = 0;
            Kills = 0;
            CurrentLevelCoins = 0;
            CoinBalance = 0;
            Guns = new string[2] {"revolver", null};
            EquippedRelics = new RelicInstance[3];
            Items = new List<string>();
        }
    }
}
