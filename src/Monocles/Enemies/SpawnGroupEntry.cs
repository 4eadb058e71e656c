/*
 * Serializable spawn entry: an enemy type name, a chance and a generation type.
 */
namespace Alsatix.Monocles
{
	[System.Serializable]
	public class SpawnGroupEntry
	{
		public int Chance;
		public string EnemyType;
		public GenerationType GenerationType;
	}
}
