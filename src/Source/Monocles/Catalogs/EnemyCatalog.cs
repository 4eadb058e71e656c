using UnityEngine;

namespace Alsatix.Monocles
{
	public static class EnemyCatalog
	{
		public static GameObject GetPrefabByName(string name)
		{
			var manager = CatalogManager.Instance;
			if (manager == null || manager.EnemyList == null) {
				return null;
			}
			return manager.EnemyList.Prefabs.Find (p => p.name == name);
		}
	}
}
