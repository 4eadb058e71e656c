using System.Collections.Generic;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    /// <summary>
    /// State of the current run, kept across scene loads
    /// </summary>
    public class PersistentGameInfo : NetworkedComponent
    {
        public static PersistentGameInfo Instance { get; private set; }

        public int LivesPerPlayer = 3;

        public GameType GameType { get; private set; }
        public int NumPlayers { get; private set; }
        public int LivesRemaining { get; private set; }
        public int LoopCount { get; private set; }
        public int CurrentZoneIndex { get; private set; }
        public bool ShowLoopNotifier { get; set; }
        public List<PlayerInfo> Players { get; private set; }
        public List<string> ZonesToPlay { get; private set; }
        public List<bool> ZoneIsFinished { get; private set; }

        string _currentZone;

        public static void ResetAll()
        {
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
                Instance = null;
            }
        }

        public override void Awake()
        {
            base.Awake();
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Players = new List<PlayerInfo>();
            StartNewRun();
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        void StartNewRun()
        {
            LoopCount = 0;
            CurrentZoneIndex = -1;
            ShowLoopNotifier = false;
            ZonesToPlay = ModLoader.GetZoneList();
            ResetFinishedZones();
        }

        void ResetFinishedZones()
        {
            ZoneIsFinished = new List<bool>();
            foreach (var zone in ZonesToPlay)
                ZoneIsFinished.Add(false);
        }

        public bool LivesAvailable()
        {
            return LivesRemaining > 0;
        }

        public int GetActivePlayerCount()
        {
            int count = 0;
            foreach (var p in Players)
            {
                if (p != null)
                    count++;
            }
            return count;
        }

        public int FindOpenPlayerIndex()
        {
            int idx = Players.IndexOf(null);
            return idx >= 0 ? idx : Players.Count;
        }

        public int FindPlayerIndex(ulong id)
        {
            return Players.FindIndex(p => p != null && p.NetPlayer == id);
        }

        public PlayerInfo FindPlayerInfo(ulong id)
        {
            int idx = FindPlayerIndex(id);
            return idx >= 0 ? Players[idx] : null;
        }

        public string GetCurrentZone()
        {
            return _currentZone;
        }

        public int GetCompletedZoneCount()
        {
            return ZoneIsFinished.FindAll(finished => finished).Count;
        }

        public void CallResetGameState()
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("ResetGameState", SendOptions.All);
            else
                ResetGameState();
        }

        [ServerRpc]
        void ResetGameState()
        {
            foreach (var p in Players)
            {
                if (p != null)
                    p.Reset();
            }
            LivesRemaining = NumPlayers * LivesPerPlayer;
            _currentZone = null;
            StartNewRun();
        }

        public void CallSetGameType(GameType type)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetGameType", SendOptions.All, (int)type);
            else
                SetGameType((int)type);
        }

        [ServerRpc]
        void SetGameType(int type)
        {
            GameType = (GameType)type;
        }

        public void CallAddUser(string name, ulong id)
        {
            CallAddUserAtIndex(name, id, Players.Count);
        }

        public void CallAddUserAtIndex(string name, ulong id, int slot)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("AddUserAtIndex", SendOptions.All, name, id, slot);
            else
                AddUserAtIndex(name, id, slot);
        }

        [ServerRpc]
        void AddUserAtIndex(string name, ulong id, int slot)
        {
            while (Players.Count <= slot)
                Players.Add(null);

            Players[slot] = new PlayerInfo { Name = name, NetPlayer = id };
            NumPlayers++;
        }

        public void CallRemovePlayer(int idx)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("RemovePlayer", SendOptions.All, idx);
            else
                RemovePlayer(idx);
        }

        [ServerRpc]
        void RemovePlayer(int idx)
        {
            Players[idx] = null;
            NumPlayers--;
        }

        public void CallSetPlayerInfo(int slot, string prefab, int colors)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetPlayerInfo", SendOptions.All, slot, prefab, colors);
            else
                SetPlayerInfo(slot, prefab, colors);
        }

        [UncheckedRpc]
        void SetPlayerInfo(int slot, string prefab, int colors)
        {
            Players[slot].PrefabToUse = prefab;
            Players[slot].ColorsToUse = colors;
        }

        public void CallIncrementLives(int amount)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("IncrementLives", SendOptions.All, amount);
            else
                IncrementLives(amount);
        }

        [ServerRpc]
        void IncrementLives(int amount)
        {
            LivesRemaining += amount;
        }

        public void CallSetCurrentZone(string zone)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetCurrentZone", SendOptions.All, zone);
            else
                SetCurrentZone(zone);
        }

        [ServerRpc]
        void SetCurrentZone(string zone)
        {
            _currentZone = zone;
            int idx = ZonesToPlay.IndexOf(zone);
            if (idx >= 0)
                CurrentZoneIndex = idx;
        }

        public void CallSetCurrentZoneComplete()
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetCurrentZoneComplete", SendOptions.All);
            else
                SetCurrentZoneComplete();
        }

        [ServerRpc]
        void SetCurrentZoneComplete()
        {
            if (CurrentZoneIndex < 0)
                return;

            ZoneIsFinished[CurrentZoneIndex] = true;

            // Every zone of this loop is done: start the next, harder loop
            if (!ZoneIsFinished.Contains(false))
                StartNextLoop();
        }

        void StartNextLoop()
        {
            LoopCount++;
            ShowLoopNotifier = true;
            ResetFinishedZones();
        }

        public void CallAdvanceZone()
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("AdvanceZone", SendOptions.All);
            else
                AdvanceZone();
        }

        [ServerRpc]
        void AdvanceZone()
        {
            CurrentZoneIndex++;
            // Past the last zone: the next loop was started as that zone was finished
            if (CurrentZoneIndex >= ZonesToPlay.Count)
            {
                CurrentZoneIndex = 0;
            }
            _currentZone = ZonesToPlay[CurrentZoneIndex];
        }

        public void CallSetLoop(int loop)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetLoop", SendOptions.All, loop);
            else
                SetLoop(loop);
        }

        [ServerRpc]
        void SetLoop(int loop)
        {
            LoopCount = loop;
        }

        public void CallTransferToResultsScreen()
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("TransferToResultsScreen", SendOptions.All);
            else
                TransferToResultsScreen();
        }

        [ServerRpc]
        void TransferToResultsScreen()
        {
            NetworkManager.LoadLevel("level_results");
        }

        public void CallEquipRelic(int player, int slot, string relic, int coinsSpent)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("EquipRelic", SendOptions.All, player, slot, relic, coinsSpent);
            else
                EquipRelic(player, slot, relic, coinsSpent);
        }

        [UncheckedRpc]
        void EquipRelic(int player, int slot, string relic, int coinsSpent)
        {
            Players[player].EquippedRelics[slot] = relic == null ? null : new RelicInstance { RelicName = relic, CoinsSpent = coinsSpent };
            // The live player wears the choice at once (its relic dialog shows it)
            foreach (var go in BetterTags.TagSystem.AllGameObjectsForTag("player"))
            {
                var live = go.GetComponent<Player>();
                if (live.GetPlayerNumber() == player)
                    live.UpdateRelics(Players[player].EquippedRelics);
            }
        }

        public void CallAddItem(int player, string item)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("AddItem", SendOptions.All, player, item);
            else
                AddItem(player, item);
        }

        [UncheckedRpc]
        void AddItem(int player, string item)
        {
            Players[player].Items.Add(item);
        }

        public void CallRemoveItem(int player, string item)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("RemoveItem", SendOptions.All, player, item);
            else
                RemoveItem(player, item);
        }

        [UncheckedRpc]
        void RemoveItem(int player, string item)
        {
            Players[player].Items.Remove(item);
        }

        public void CallClearItems(int player)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("ClearItems", SendOptions.All, player);
            else
                ClearItems(player);
        }

        [UncheckedRpc]
        void ClearItems(int player)
        {
            Players[player].Items.Clear();
        }

        public void CallUpdateGuns(int player, string gunOne, string gunTwo)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("UpdateGuns", SendOptions.All, player, gunOne, gunTwo);
            else
                UpdateGuns(player, gunOne, gunTwo);
        }

        [UncheckedRpc]
        void UpdateGuns(int player, string gunOne, string gunTwo)
        {
            Players[player].Guns = new string[2] { gunOne, gunTwo };
        }

        public void CallSetCoins(int player, int runCoins, int balance)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetCoins", SendOptions.All, player, runCoins, balance);
            else
                SetCoins(player, runCoins, balance);
        }

        [UncheckedRpc]
        void SetCoins(int player, int runCoins, int balance)
        {
            Players[player].CurrentLevelCoins = runCoins;
            Players[player].CoinBalance = balance;
        }

        public void CallSetKills(int player, int kills)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetKills", SendOptions.All, player, kills);
            else
                SetKills(player, kills);
        }

        [UncheckedRpc]
        void SetKills(int player, int kills)
        {
            Players[player].Kills = kills;
        }

        public void CallSetDeaths(int player, int deaths)
        {
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetDeaths", SendOptions.All, player, deaths);
            else
                SetDeaths(player, deaths);
        }

        [UncheckedRpc]
        void SetDeaths(int player, int deaths)
        {
            Players[player].Deaths = deaths;
        }
    }
}
