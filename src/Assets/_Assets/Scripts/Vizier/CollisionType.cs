namespace Vizier
{
	public enum CollisionType
	{
		Full,
		HalfHeight
	}
}
