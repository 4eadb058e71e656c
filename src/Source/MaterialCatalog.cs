using Alsatix.Monocles;

using UnityEngine;

public static class MaterialCatalog
{
	public static Material GetMaterial(string name)
	{
		var manager = CatalogManager.Instance;
		if (manager == null || manager.MaterialList == null) {
			return null;
		}
		return manager.MaterialList.Materials.Find (m => m.name == name);
	}
}
