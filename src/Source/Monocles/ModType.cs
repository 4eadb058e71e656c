/*
 * Holds string constants naming kinds of mod content: weapons, zones, enemies, and collections of
 * loot tables, loot, relics, sound effects, particles, enemies and items.
 */
namespace Alsatix.Monocles
{
	public class ModType
	{

		public const string WEAPON = "weapon";
		public const string LOOT_TABLE_COLLECTION = "loot_table_collection";
		public const string LOOT_COLLECTION = "loot_collection";
		public const string RELIC_COLLECTION = "relic_collection";
		public const string SOUND_EFFECT_COLLECTION = "sound_effect_collection";
		public const string PARTICLE_COLLECTION = "particle_collection";
		public const string ENEMY_COLLECTION = "enemy_collection";
		public const string ZONE = "zone";
		public const string ENEMY = "enemy";
		public const string ITEM_COLLECTION = "item_collection";
	}
}
