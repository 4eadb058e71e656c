/*
 * Defines relic data loaded from mod files and the player's owned copy of a relic. A Relic keeps a
 * coin cost and an effect for each level in two parallel lists. Validate checks that those lists
 * are non-empty and equal in length, along with names and icons. A RelicInstance stores only the
 * relic name and the coins spent. It resolves the Relic from the catalog on demand and derives its
 * level, progress and current effect by comparing CoinsSpent with LevelCosts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles
{
	[Serializable]
	public class RelicEffect
	{
		public EffectModifiesOptions Modifies;
		public EffectStatOptions Stat;
		public float Change;
		public StatusEffect Effect;
		
		public string GunType;
	}
	
	[Serializable]
	public class Relic : ICatalogEntry, IModResource
	{
		public int Levels;
		public string Name;
		public string VisibleName;
		public string Description;
		public string IconName;
		public string LargeIconName;
		public string source;
		
		public List<int> LevelCosts;
		public List<RelicEffect> Effects;
		
		public string GetName()
		{
			return Name;
		}
		
		public string GetModFile()
		{
			return source;
		}
		
		public bool Validate(List<ValidationError> errors)
		{
			// Checks keep going after a failure so every problem is reported at once.
			bool isValid = true;
			if (string.IsNullOrEmpty(this.Name))
			{
				isValid = false;
				errors.Add(new ValidationError(this, "invalid Name property"));
			}
			
			if(SpriteCatalog.Instance.GetSprite(IconName) == null)
			{
				isValid = false;
				errors.Add(new ValidationError(this, "invalid IconName property"));
			}
			
			if(SpriteCatalog.Instance.GetSprite(LargeIconName) == null)
			{
				isValid = false;
				errors.Add(new ValidationError(this, "invalid LargeIconName property"));
			}
			
			if(string.IsNullOrEmpty(VisibleName))
			{
				isValid = false;
				errors.Add(new ValidationError(this, "invalid VisibleName property"));
			}
			
			if(LevelCosts.Count == 0 || Effects.Count == 0)
			{
				isValid = false;
				errors.Add(new ValidationError(this, "relics must have level cost and effects arrays with at least one item"));
			}
			
			if(LevelCosts.Count != Effects.Count)
			{
				isValid = false;
				errors.Add(new ValidationError(this, "relics must have the same number of level costs and effects"));
			}

			return isValid;
		}
	}
	
	// represents a single instantiation of a relic
	// originates from the user's collection in PlayerRelicCollection
	[Serializable]
	public class RelicInstance
	{
		public string RelicName;
		public int CoinsSpent;
		
		/// <summary>
		/// Not serialized; filled by name from the catalog after decoding or on the first GetRelic.
		/// </summary>
		[TinyJSON.Exclude]
		public Relic Relic;

		[TinyJSON.AfterDecode]
		public void OnLoad()
		{
			GetRelic();
		}
		
		public bool AppliesToPlayer()
		{
			// Only the first level's effect is checked here, while AppliesToPlayerStat uses the
			// current level's effect.
			return GetRelic().Effects[0].Modifies == EffectModifiesOptions.PlayerStat;
		}
		
		public bool AppliesToPlayerStat(EffectStatOptions stat)
		{
			RelicEffect effect = GetEffectForCurrentLevel();
			return ((effect.Modifies == EffectModifiesOptions.PlayerStat) &&
					     (effect.Stat == stat));
		}
		
		public bool AppliesToGun(Gun toCheck, EffectStatOptions option)
		{
			var effect = GetEffectForCurrentLevel();
			if(effect.Modifies == EffectModifiesOptions.Gun)
			{
				var gunType = effect.GunType;
				// "all" matches any gun; otherwise the gun id must equal GunType.
				return ((gunType == "all" || toCheck.id == gunType) && effect.Stat == option);
			}
			return false;
		}
		
		public int GetCurrentLevel()
		{
			var relic = GetRelic();
			// The level is the highest index whose cost CoinsSpent reaches. With LevelCosts [0,
			// 100, 250] and 120 spent, index 2 fails and index 1 matches, so the level is 1; below
			// every cost it falls back to 0.
			for(int i=relic.Levels-1; i>=0; i--)
			{
				if(CoinsSpent >= relic.LevelCosts[i])
				{
					return i;
				}
			}
			
			return 0;
		}
		
		public bool IsMaxLevel()
		{
			var relic = GetRelic();
			return CoinsSpent >= relic.LevelCosts[relic.LevelCosts.Count-1];
		}
		
		public void Upgrade()
		{
			if(IsMaxLevel())
				return;
			
			var relic = GetRelic();
			// Upgrading sets the spent total to the next level's cost, so 120 spent at level 1
			// becomes 250.
			CoinsSpent = relic.LevelCosts[GetCurrentLevel() + 1];
		}
		
		public float GetLevelProgress()
		{
			var relic = GetRelic();
			int level = GetCurrentLevel();
			if(level == relic.Levels-1)
				return 1f;
			
			int toNext = relic.LevelCosts[level + 1];
			int spent = CoinsSpent;
			
			// Progress is measured within the current level: with 120 spent between costs 100 and
			// 250 it is 20 / 150, about 0.13.
			int lastLevelCost = relic.LevelCosts[level];
			toNext -= lastLevelCost;
			spent -= lastLevelCost;
			
			return spent / (float)toNext;
		}
		
		public RelicEffect GetEffectForCurrentLevel()
		{
			return GetRelic().Effects[GetCurrentLevel()];
		}
		
		public Relic GetRelic()
		{
			if(Relic == null)
			{
				Relic = Catalog<Relic>.GetEntryByName(RelicName);
			}
			return Relic;
		}
	}
}
