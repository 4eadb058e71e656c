namespace Mapgen.Common {
	public enum TMXLayerType {
		tilelayer,
		objectgroup
	}
}
