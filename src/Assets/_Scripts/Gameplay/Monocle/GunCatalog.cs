/*
 * Maps gun names to prefabs with a linear search over a list stored in a ScriptableObject. The
 * first entry whose Name matches wins, and a missing name returns null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles {
  [System.Serializable]
  public class GunCatalogEntry {
    public string Name;
    public GameObject Prefab;
    public string SpawnType;
  }




  public class GunCatalog : ScriptableObject {
    public List<GunCatalogEntry> Entries;




    public GameObject GetGunPrefab(string name) {
      var entry = this.GetEntry(name);

      if (entry == null) {
        return null;
      }

      return this.GetEntry(name).Prefab;
    }


    public GunCatalogEntry GetEntry(string name) {
      foreach (var e in this.Entries) {
        if (e.Name == name) {
          return e;
        }
      }

      return null;
    }
  }
}
