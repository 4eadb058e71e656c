/*
 * Serialized settings for one zone, plus helpers that shuffle its objectives, resolve its mod
 * entry and generator, and expose it to a generation context.
 */
using System;
using System.Collections.Generic;
using Alsatix.Monocles;
using Alsatix.Monocles.Gen2;
using UnityEngine;
using Vizier;
using Mapgen;

[System.Serializable]
public class ZoneInfo
{
  public string Identifier;
  public string VisibleName;
  public string LevelPrefix;
  public GameObject BossObjective;
  public List<GameObject> AvailableObjectives;
  public List<Autotiler> Autotilers;
  public Color BackgroundColor;
  public AudioClip ZoneMusic;
  public bool ShowLevelIntro;
  public Sprite LevelSprite;

  public string ZoneMod;

  /// <summary>
  /// Shuffles a copy, so AvailableObjectives keeps its order across calls.
  /// </summary>
  public List <GameObject> GetObjectiveBag(System.Random rand)
  {
    var list = new List<GameObject>(AvailableObjectives);
    list.Shuffle(rand);
    return list;
  }

  public ZoneModInfo GetModInfo()
  {
    return Catalog<ZoneModInfo>.GetEntryByName(ZoneMod);
  }

  /// <summary>
  /// Resolves the ZoneModInfo named by ZoneMod and returns that entry's default map generator.
  /// </summary>
  public Generator GetGenerator()
  {
    return GetModInfo().GetDefaultMapGenerator();
  }

  /// <summary>
  /// Stores this zone under the key "info" for code that reads the context.
  /// </summary>
  public void PopulateContext(Context ctx)
  {
    ctx.Data["info"] = this;
  }
}
