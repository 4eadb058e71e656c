namespace Alsatix.Monocles
{
	public enum ZoneLayer
	{
		Level_0 = 9,
		Level_1 = 10,
		Level_2 = 11,
		Level_3 = 12,
		Level_4 = 13
	}
}
