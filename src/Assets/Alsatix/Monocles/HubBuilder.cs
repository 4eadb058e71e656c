/*
 * Builds the hub map from a fixed Tiled export, airship.json, which is read from the mod path root
 * at construction. Build turns the floor, shadow, roof and collision layers into MapLayers,
 * derives a wall layer from floor tiles whose tileset property type is "wall", and places the
 * start at the "start" object. CreateTilemap and MakeTransitions read the Map that Build stored,
 * so Build must run first. GetCenterPoint converts object pixel rectangles into tile coordinates.
 * MakeTransitions places one transition prop per "port" object and binds each one to a zone in
 * PersistentGameInfo.
 */
using System.IO;
using Mapgen.Common;
using Alsatix.Monocles;
using TinyJSON;
using UnityEngine;
using Vizier;
using Random = System.Random;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
public class HubBuilder
{
  private readonly TMXMapData _loadedMap;
  private Map         _map;
  private readonly Random      _mapRand;

  public HubBuilder(Random mapRand, System.Random authRand, ZoneInfo info)
  {
    _mapRand = mapRand;

    string mapPath  = Path.Combine(ModLoader.GetPathRoot(), "Mods/base/zones/00_airship/exported_maps/airship.json");
    string levelDef = File.ReadAllText(mapPath);

    _loadedMap = JSON.Load(levelDef).Make<TMXMapData>();

    Debug.Log(JSON.Dump(_loadedMap));
  }

  /// <summary>
  /// Sets up the same layers as the parameterless Build but leaves the spawn list unfilled.
  /// </summary>
  public Map Build(bool isAuthority, Point startingPosition, GameObject parent, int layer, Tileset atlas, int playerCount)
  {
    _map = new Map(_loadedMap.width, _loadedMap.height, MapType.Hub);
    var interactionLayer = _loadedMap.FindLayer("interaction_elements");
    var startObj = interactionLayer.FindObject("start");

    Vector3 startPos = GetCenterPoint(startObj);

    _map.StartingPosition = new Point(Mathf.RoundToInt(startPos.x), Mathf.RoundToInt(startPos.y));

    _map.AddLayer(CreateLayer(_loadedMap.FindLayer("floor"), 0.0f));
    _map.AddLayer(CreateLayer(_loadedMap.FindLayer("shadow"), -0.00001f));
    _map.AddLayer(CreateWallLayer(_loadedMap.FindLayer("floor"), "walls", _loadedMap.tilesets[0]));
    _map.AddLayer(CreateLayer(_loadedMap.FindLayer("roof"), -0.00002f));
    // setNonEmptyAsWall makes every collision tile a Wall instead of a Floor.
    _map.AddLayer(CreateLayer(_loadedMap.FindLayer("collision"), -0.00003f, true));

    return _map;
  }
  /// <summary>
  /// Unlike the overload above, this one also fills the map's spawn list with the hub props.
  /// </summary>
  public Map Build()
    {
        _map = new Map(_loadedMap.width, _loadedMap.height, MapType.Hub);
        var interactionLayer = _loadedMap.FindLayer("interaction_elements");
        var startObj = interactionLayer.FindObject("start");

        Vector3 startPos = GetCenterPoint(startObj);

        _map.StartingPosition = new Point(Mathf.RoundToInt(startPos.x), Mathf.RoundToInt(startPos.y));

        _map.AddLayer(CreateLayer(_loadedMap.FindLayer("floor"), 0.0f));
        _map.AddLayer(CreateLayer(_loadedMap.FindLayer("shadow"), -0.00001f));
        _map.AddLayer(CreateWallLayer(_loadedMap.FindLayer("floor"), "walls", _loadedMap.tilesets[0]));
        _map.AddLayer(CreateLayer(_loadedMap.FindLayer("roof"), -0.00002f));
        _map.AddLayer(CreateLayer(_loadedMap.FindLayer("collision"), -0.00003f, true));

        FillSpawnList(_map);
        return _map;
    }


    /// <summary>
    /// Reads _map, so Build must have run. The new object joins the parent's layer and is tagged
    /// "map".
    /// </summary>
    public GameObject CreateTilemap(GameObject parent, Tileset atlas)
  {
    var go = new GameObject("map");

    go.transform.parent = parent.transform;
    go.layer = parent.layer;

    var tilemap = go.AddComponent<Tilemap>();
    tilemap.Tileset = atlas;
    tilemap.InitializeFromMap(_map, _mapRand);
    var tag = go.AddComponent<BetterTags.Tag>();
    tag.AddTag("map");

    return go;
  }

  /// <summary>
  /// TMX data is row-major from the top, with 1-based ids and 0 for empty. Subtracting 1 turns
  /// empty into -1, and y is flipped so that row 0 is the bottom. With width 10 and height 8, index
  /// 23 gives x = 3 and y = 8 - 2 - 1 = 5. Each non-empty tile becomes Floor (or Wall when the flag
  /// is set), and its id is kept as a decoration hint.
  /// </summary>
  private MapLayer CreateLayer(TMXLayer layerData, float offset, bool setNonEmptyAsWall = false)
  {
    var layer = new MapLayer(layerData.width, layerData.height);
    layer.Offset = offset;
    layer.Name = layerData.name;
    var hints = new DecorationHints(layer.Width, layer.Height);
    for (var i = 0; i < layerData.data.Length; i++)
    {
      int tile = layerData.data[i] - 1;
      var x = i%layerData.width;
      var y = layerData.height - i / layerData.width - 1;

      bool nonEmpty = tile != -1;
      layer.SetTile(x, y, nonEmpty ? (setNonEmptyAsWall ? TileType.Wall : TileType.Floor) : TileType.Empty);
      hints.SetHint(x, y, tile);
    }
    layer.DecorationHints = hints;
    return layer;
  }

  /// <summary>
  /// Reads the floor layer and keeps only tiles whose tileset property type is "wall". Those become
  /// Wall with their id as the hint; all others become Empty with hint -1. Properties are keyed by
  /// the id as a string, after the same minus-one shift used in CreateLayer.
  /// </summary>
  private MapLayer CreateWallLayer(TMXLayer floorLayer, string layerName, TMXTileset tileset)
  {
    var layer = new MapLayer(floorLayer.width, floorLayer.height);
    layer.Offset = 0.0f;
    layer.Name = layerName;

    var hints = new DecorationHints(layer.Width, layer.Height);

    for (var i = 0; i < floorLayer.data.Length; i++)
    {
      int tile = floorLayer.data[i] - 1;
      var x = i % floorLayer.width;
      var y = floorLayer.height - i / floorLayer.width - 1;
      CustomTileProperties properties = null;

      if (tileset.tileproperties.ContainsKey(tile.ToString()))
      {
        properties = tileset.tileproperties[tile.ToString()];
      }

      if (properties != null && properties.type == "wall")
      {
        layer.SetTile(x, y, TileType.Wall);
        hints.SetHint(x, y, tile);
      }
      else
      {
        layer.SetTile(x, y, TileType.Empty);
        hints.SetHint(x, y, -1); 
      }
    }

    layer.DecorationHints = hints;

    return layer;
  }

  public void CreateProps(Map map, GameObject propRoot)
  {
    FillSpawnList(map);
  }

  /// <summary>
  /// Each "prop" object in the interaction layer becomes a PropSpawn, named after the object and
  /// placed at its center point.
  /// </summary>
  public void FillSpawnList(Map map)
  {
    var propLayer = _loadedMap.FindLayer("interaction_elements");
    var props = propLayer.FindObjectsOfType("prop");

    foreach (var prop in props)
    {
      Vector3 position = GetCenterPoint(prop);
      var spawn = new PropSpawn(prop.name, position);
      map.SpawnList.Add(spawn);
    }
  }

  /// <summary>
  /// Ports are sorted by name so that the i-th port binds to ZonesToPlay[i]. ZoneIsFinished[i] is
  /// passed as the locked flag, so finished zones lock. Ports beyond the zone count get "unknown".
  /// Needs _map from Build.
  /// </summary>
  public void MakeTransitions(PersistentGameInfo pgi, GameObject propRoot)
  {
    var interactionLayer = _loadedMap.FindLayer("interaction_elements");
    var mapBg            = interactionLayer.FindObject("map_bg");

    Vector3    bgCenter    = this.GetCenterPoint(mapBg);
    GameObject mapFloor    = PropCollection.CreatePropAt("Map Floor Prefab", bgCenter, this._map, propRoot);

    var ports = interactionLayer.FindObjectsOfType("port");
    ports.Sort((a, b) => { return a.name.CompareTo(b.name); });

    for (int i = 0; i < ports.Count; i++) 
    {
      bgCenter = GetCenterPoint(ports[i]);
      mapFloor = PropCollection.CreatePropAt("Hub Transition Prefab", bgCenter, _map, propRoot); 
      var transition = mapFloor.GetComponent<HubTransition>();
      transition.CallSetLayerRecursively(propRoot.layer);
      transition.CallSetParent(Zone.ToTag(propRoot.layer) + "_props");
      if (i < pgi.ZonesToPlay.Count) {
        transition.CallSetInfo(pgi.ZonesToPlay[i], pgi.ZoneIsFinished[i]);
      }
     else {
        transition.CallSetInfo("unknown", false);
     }
    }
  }

  /// <summary>
  /// Converts an object's pixel rectangle and pivot into tile units with y counted from the bottom,
  /// at 16 pixels per tile. For a map 20 tiles high (320 px), an object at x 32, y 48, sized 16×16
  /// with pivot (0.5, 0.5), gives x = 40 / 16 = 2.5 and y = (320 - 56 - 1) / 16 = 16.4375.
  /// </summary>
  private Vector3 GetCenterPoint(TMXObject obj)
  {
    Vector2 pivot = obj.properties.GetPivot();
    var output = new Vector3
    {
      x = obj.x + obj.width * pivot.x,
      y = _loadedMap.height * 16 - (obj.y + obj.height * (1.0f - pivot.y)) - 1
    };
    output.x /= 16;
    output.y /= 16;
    return output;
  }
}
}
