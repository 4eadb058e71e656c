/*
 * Keeps the relics the player owns as a lazily loaded singleton, stored as JSON under the
 * application's persistent data path. The first read of Instance loads the file, or creates and
 * saves an empty collection if none exists. After that, adding, upgrading or clearing writes the
 * whole collection back at once.
 */
using System.Collections.Generic;
using System.IO;
using TinyJSON;
using UnityEngine;

namespace Alsatix.Monocles
{
	// singleton class representing the relics the player has collected
	// handles saving these relics to the disk
	public class PlayerRelicCollection
	{
		public List<RelicInstance> AvailableRelics;
		
		static PlayerRelicCollection _instance;
		static readonly string SAVE_FILE = "Saves/game_data.json";
		
		public PlayerRelicCollection()
		{
			AvailableRelics = new List<RelicInstance>();
		}

		static string GetFilePath()
		{
			return Path.Combine(Application.persistentDataPath, SAVE_FILE);
		}
		
		public static PlayerRelicCollection Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = LoadRelics();
				}
				return _instance;
			}
		}
		
		public static void ClearAllRelics()
		{
			Instance.ClearProgress();
		}
		
		static PlayerRelicCollection LoadRelics()
		{
			var filePath = GetFilePath();
			
			CreateDirectoryIfNeeded(filePath);
			
			if (File.Exists(filePath))
			{
				string dataAsJson = File.ReadAllText(filePath);
				var coll = JSON.Load(dataAsJson);
				// Decoding runs each RelicInstance's after-decode hook, which looks up its Relic
				// in the catalog.
				return coll.Make<PlayerRelicCollection>();
			}
			else
			{
				_instance = new PlayerRelicCollection();
				_instance.Save();
				return _instance;
			}
		}
		
		static void CreateDirectoryIfNeeded(string path)
		{
			var dir = Path.GetDirectoryName(path);
			if(!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
		}
		
		public void Save()
		{
			var path = GetFilePath();
			string dataAsJson = JSON.Dump(this, EncodeOptions.None);
			File.WriteAllText(path, dataAsJson);
		}
		
		void ClearProgress()
		{
			AvailableRelics.Clear();
			Save();
		}
		
		public RelicInstance AddRelic(string name)
		{
			// Ownership is by name; adding a relic already owned returns the existing entry
			// without saving.
			foreach(var relic in AvailableRelics)
			{
				if(relic.RelicName == name)
				{
					return relic;
				}
			}
			
			RelicInstance instance = new RelicInstance();
			instance.RelicName = name;
			instance.CoinsSpent = 0;
			
			AvailableRelics.Add(instance);
			Save();
			return instance;
		}
		
		public List<RelicInstance> GetRelics()
		{
			return AvailableRelics;
		}
		
		public RelicInstance UpgradeRelic(string relic)
		{
			// The relic must already be owned; FindRelic returns null for an unknown name.
			var toUpgrade = FindRelic(relic);
			toUpgrade.Upgrade();
			Save();
			return toUpgrade;
		}
		
		RelicInstance FindRelic(string name)
		{
			foreach(var relic in AvailableRelics)
			{
				if(relic.RelicName == name)
				{
					return relic;
				}
			}
			
			return null;
		}
	}
}
