/*
 * Counts loot spawned during a run by type and tier, plus per-player kills, deaths and coins, in
 * static fields. SubmitStats turns the counts into four Unity Analytics custom events, logs each
 * one and then resets everything for the next run.
 */
using UnityEngine.Analytics;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles {
	public class PlayerStats {
		public int Kills;
		public int Deaths;
		public int Coins;
	}

	public class GameStats {
		public static int Coins;
		public static int CommonGuns;
		public static int UncommonGuns;
		public static int RareGuns;
		public static int CommonRelics;
		public static int UncommonRelics;
		public static int RareRelics;
		public static int HealthItems;
		public static int CommonItems;
		public static int UncommonItems;
		public static int RareItems;

		/// <summary>
		/// Keyed by player number; entries are created on first use by GetInfoForPlayer.
		/// </summary>
		public static Dictionary<int, PlayerStats> PlayerStatInfo;

		public static void ResetStats() {
			Coins = 0;
			CommonGuns = 0;
			UncommonGuns = 0;
			RareGuns = 0;
			CommonRelics = 0;
			UncommonRelics = 0;
			RareRelics = 0;
			CommonItems = 0;
			UncommonItems = 0;
			RareItems = 0;
			HealthItems = 0;
			// A new dictionary drops all per-player entries at once.
			PlayerStatInfo = new Dictionary<int, PlayerStats>();
		}

		public static void IncrementPlayerCoins(int playerNum, int numCoins) {
			PlayerStats stats = GetInfoForPlayer(playerNum);
			stats.Coins += numCoins;
		}

		public static void IncrementPlayerKills(int playerNum, int numKills) {
			PlayerStats stats = GetInfoForPlayer(playerNum);
			stats.Kills += numKills;
		}

		public static void IncrementPlayerDeaths(int playerNum, int deaths) {
			PlayerStats stats = GetInfoForPlayer(playerNum);
			stats.Deaths += deaths;
		}

		public static PlayerStats GetInfoForPlayer(int playerNum) {
			if(PlayerStatInfo == null) {
				// Created lazily so the Increment methods work even before ResetStats has run;
				// capacity 4 is only an initial size.
				PlayerStatInfo = new Dictionary<int, PlayerStats>(4);
			}
			if(!PlayerStatInfo.ContainsKey(playerNum)) {
				// Each unseen player number gets zeroed stats, so increments simply add to 0.
				PlayerStatInfo[playerNum] = new PlayerStats();
			}
			return PlayerStatInfo[playerNum];
		}

		public static void SubmitStats() {
			// On a networked multiplayer client only the server submits; single player and other
			// game types pass this check.
			if(PersistentGameInfo.Instance.GameType == GameType.NetworkMP && !NetworkManager.IsServer) {
				return;
			}
			int loopCount = PersistentGameInfo.Instance.LoopCount;
			int zoneCount = PersistentGameInfo.Instance.GetCompletedZoneCount();
			// Zones from earlier loops are added to the completed count: with LoopCount 1 and 5
			// zones to play, 2 completed zones give 7.
			zoneCount += PersistentGameInfo.Instance.ZonesToPlay.Count * loopCount;

			// Any game type other than SinglePlayer is reported as "online".
			Dictionary<string, object> generalStats = new Dictionary<string, object>() {
				{ "loops", loopCount },
				{ "num_players", PersistentGameInfo.Instance.NumPlayers },
				{ "type", PersistentGameInfo.Instance.GameType == GameType.SinglePlayer ? "local" : "online" },
				{ "zones_beaten", zoneCount },
				{ "coins", Coins },
				{ "health_items", HealthItems }
			};

			// Per-zone rates use integer division by zoneCount + 1, which keeps the divisor at
			// least 1 when no zone was beaten; for example 10 guns over 7 zones give 10 / 8 = 1.
			Dictionary<string, object> gunStats = new Dictionary<string, object>() {
				{ "zones_beaten", zoneCount },
				{ "num_players", PersistentGameInfo.Instance.NumPlayers },
				{ "guns_tier_1", CommonGuns },
				{ "guns_tier_2", UncommonGuns },
				{ "guns_tier_3", RareGuns },
				{ "guns_per_zone", (CommonGuns + UncommonGuns + RareGuns) / (zoneCount + 1) },
			};

			Dictionary<string, object> relicStats = new Dictionary<string, object>() {
				{ "zones_beaten", zoneCount },
				{ "num_players", PersistentGameInfo.Instance.NumPlayers },
				{ "relics_tier_1", CommonRelics },
				{ "relics_tier_2", UncommonRelics },
				{ "relics_tier_3", RareRelics },
				{ "relics_per_zone", (CommonRelics + UncommonRelics + RareRelics) / (zoneCount + 1) },
			};

			Dictionary<string, object> itemStats = new Dictionary<string, object>() {
				{ "zones_beaten", zoneCount },
				{ "num_players", PersistentGameInfo.Instance.NumPlayers },
				{ "items_tier_1", CommonItems },
				{ "items_tier_2", UncommonItems },
				{ "items_tier_3", RareItems },
				{ "items_per_zone", (CommonItems + UncommonItems + RareItems) / (zoneCount + 1) },
			};

			Analytics.CustomEvent("game_stats_general", generalStats);
			Analytics.CustomEvent("game_stats_gun", gunStats);
			Analytics.CustomEvent("game_stats_relic", relicStats);
			Analytics.CustomEvent("game_stats_item", itemStats);

			PrintStatsDebug(generalStats);
			PrintStatsDebug(gunStats);
			PrintStatsDebug(relicStats);
			PrintStatsDebug(itemStats);

			// Counters are cleared only after all four events are sent, so the next run starts
			// from zero.
			ResetStats();
		}

		static void PrintStatsDebug(Dictionary<string, object> data) {
			StringBuilder sb = new StringBuilder();
			foreach(KeyValuePair<string, object> kvp in data) {
				// Pairs are written on one line as "key: value," with a trailing comma after the
				// last.
				sb.AppendFormat("{0}: {1},", kvp.Key, kvp.Value);
			}

			Debug.Log(sb.ToString());
		}

		/// <summary>
		/// Called for each spawned loot. Coins add their amount rather than counting drops, and
		/// loot types not listed are ignored.
		/// </summary>
		public static void LootSpawned(Loot toLog) {
			switch(toLog.LootType) {
			case LootType.Coins:
				Coins += toLog.CoinAmount;
				break;
			case LootType.Gun:
				LogGun(toLog);
				break;
			case LootType.Relic:
				LogRelic(toLog);
				break;
			case LootType.Health:
				HealthItems++;
				break;
			case LootType.Item:
				LogItem(toLog);
				break;
			}
		}

		static void LogGun(Loot toLog) {
			// Tiers other than Common, Uncommon and Rare are not counted.
			switch(toLog.Tier) {
			case LootTier.Common:
				CommonGuns++;
				break;
			case LootTier.Uncommon:
				UncommonGuns++;
				break;
			case LootTier.Rare:
				RareGuns++;
				break;
			}
		}

		static void LogRelic(Loot toLog) {
			// Relics follow the same tier counting as guns.
			switch(toLog.Tier) {
			case LootTier.Common:
				CommonRelics++;
				break;
			case LootTier.Uncommon:
				UncommonRelics++;
				break;
			case LootTier.Rare:
				RareRelics++;
				break;
			}
		}

		static void LogItem(Loot toLog) {
			switch(toLog.Tier) {
			case LootTier.Common:
				CommonItems++;
				break;
			case LootTier.Uncommon:
				UncommonItems++;
				break;
			case LootTier.Rare:
				RareItems++;
				break;
			}
		}
	}
}
