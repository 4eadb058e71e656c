using UnityEngine;

namespace Alsatix.Monocles
{
	public class CatalogManager : MonoBehaviour
	{
		public static CatalogManager Instance;

		public ZoneCatalog ZoneCatalog;
		public CharacterCatalog CharacterCatalog;
		public GunCatalog GunCatalog;
		public MaterialList MaterialList;
		public EnemyList EnemyList;

		void Awake()
		{
			Instance = this;
		}
	}
}
