namespace Alsatix.Monocles
{
	public interface ICatalogEntry
	{
		string GetName();
	}
}
