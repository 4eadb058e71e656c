/*
 * Asset that maps zone names to ZoneInfo by exact, case-sensitive match, returning the first match
 * or null.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ZoneCatalogEntry
{
  public string    Name;
  public ZoneInfo  Info;
}

public class ZoneCatalog : ScriptableObject 
{
  public List<ZoneCatalogEntry> Entries;

  public ZoneInfo ZoneInfoForName(string name)
  {
    foreach (ZoneCatalogEntry item in Entries)
    {
      if (item.Name == name)
      {
        return item.Info;
      }
    }

    return null;
  }

}
