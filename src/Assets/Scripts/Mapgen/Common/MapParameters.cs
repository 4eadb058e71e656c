/*
 * Empty base type that DorteVexParameters extends with generator settings.
 */
namespace Mapgen.Common
{
	public class MapParameters{
		public MapParameters ()
		{
		}
	}
}
