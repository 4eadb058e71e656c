namespace Alsatix.Monocles
{
	public enum OldLootRank
	{
		Small,
		Medium,
		Large,
		Huge,
		Boss
	}

	public enum EnemyTier
	{
	}
}
