namespace Alsatix.Monocles
{
	public interface IModResource
	{
		string GetModFile();
	}
}
