/*
 * Holds a generated level: its size and type, tile layers kept sorted by offset, and a separate
 * exclusion layer marking tiles where nothing should be placed. It also keeps a per-tile integer
 * prop mask, prop spawns, and the cells with their start and end points. Tile queries go through
 * GetTopmostTile, which takes the last non-empty tile across the layers, and the wall, traversal
 * and neighbour tests build on it. PropSpawn pairs a prop name with a world position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mapgen.Common
{
    [Serializable]
    public class PropSpawn
    {
        public string PropName;
        public Vector3 Location;

        public PropSpawn() { }
        public PropSpawn(string name, Vector3 loc)
        {
            Location = loc;
            PropName = name;
        }
    }

    [Serializable]
    public class Map
    {
        public int Width;
        public int Height;
        public MapType MapType;

        public List<MapLayer> Layers;
        public MapLayer ExclusionMap;

        public int Layer;
        public int[] PropMask;
        public List<PropSpawn> SpawnList;
        public List<Cell> Cells;

        public Cell StartCell;
        public Point StartingPosition;
        public Cell EndCell;
        public Point EndingPosition;

        public bool HasObjective = false;
        public bool IsBossMap = false;

        public Map(int w, int h, MapType t)
        {
            Layers = new List<MapLayer> ();
            this.MapType = t;
            this.Width = w;
            this.Height = h;
            this.Cells = new List<Cell> ();
            this.PropMask = new int[w * h];
            this.SpawnList = new List<PropSpawn> ();

            // The exclusion layer reuses tile types as flags: Wall means excluded and Empty means
            // free.
            this.ExclusionMap = new MapLayer(w, h);
        }

        /// <summary>
        /// Returns the first layer with a matching name, or null when none matches.
        /// </summary>
        public MapLayer FindLayer(string name)
        {
            foreach (MapLayer l in Layers)
            {
                if (l.Name == name)
                    return l;
            }

            return null;
        }

        public Cell FindCell(int id)
        {
            for (int i = 0; i < Cells.Count; ++i)
            {
                if (Cells[i].Id == id)
                    return Cells[i];
            }

            return null;
        }

        public bool IsTileExcluded(int x, int y)
        {
            return ExclusionMap.GetTile(x, y) == TileType.Wall;
        }

        public void SetTileExcluded(int x, int y, bool isExcluded)
        {
            ExclusionMap.SetTile(x, y, isExcluded ? TileType.Wall : TileType.Empty);
        }

        /// <summary>
        /// Requires a layer named "floor". Marks Wall and HalfHighWall tiles as excluded; nothing
        /// is cleared here, so tiles already excluded stay excluded.
        /// </summary>
        public void InitExclusionMap()
        {
            MapLayer tiles = FindLayer("floor");

            for (int x = 0; x < Width; ++x)
            {
                for (int y = 0; y < Height; ++y)
                {
                    TileType ttype = tiles.GetTile(x, y);

                    if (ttype == TileType.Wall || ttype == TileType.HalfHighWall)
                    {
                        ExclusionMap.SetTile(x, y, TileType.Wall);
                    }
                }
            }
        }

        /// <summary>
        /// Row-major like the tile layers; writes off the map are ignored, while GetPropValue has
        /// no such check.
        /// </summary>
        public void SetPropValue(int x, int y, int val)
        {
            if (x < 0 || x >= Width || y < 0 || y >= Height)
                return;

            PropMask[x + (y * Width)] = val;
        }

        public int GetPropValue(int x, int y)
        {
            return PropMask[x + (y * Width)];
        }

        /// <summary>
        /// A leaf cell has exactly one connection. With excludeEnds set, leaves whose bounds hold
        /// the start or end position are left out.
        /// </summary>
        public List<Cell> GetLeafCells(bool excludeEnds)
        {
            List<Cell> ret = new List<Cell>();
            foreach (Cell c in Cells)
            {
                if (c.Connections.Count != 1)
                    continue;

                bool containsEndpoint = c.Bounds.ContainsPoint(StartingPosition) || c.Bounds.ContainsPoint(EndingPosition);
                if (excludeEnds && containsEndpoint)
                    continue;

                ret.Add(c);
            }

            return ret;
        }

        /// <summary>
        /// Re-sorts after every add so GetTopmostTile can rely on list order.
        /// </summary>
        public void AddLayer(MapLayer toAdd)
        {
            Layers.Add(toAdd);

            Layers.Sort(MapLayer.SortByOffset);
        }

        /// <summary>
        /// Scans from the last layer back to the first and returns the first tile that is not
        /// Empty; Empty comes back only when every layer is empty there.
        /// </summary>
        public TileType GetTopmostTile(int x, int y)
        {
            for (int i = Layers.Count - 1; i >= 0; --i)
            {
                TileType ret = Layers[i].GetTile(x, y);
                if (ret != TileType.Empty)
                    return ret;
            }
            
            return TileType.Empty;
        }

        /// <summary>
        /// Wall, HalfHighWall and Empty all count as blocking. With use8Way false, only the four
        /// neighbours whose summed axis offset is 1 are tested; diagonals sum to 2 and are skipped.
        /// </summary>
        public bool IsWallAdjacent(int x, int y, bool use8Way=true)
        {
            for (int xComparison = x - 1; xComparison <= x + 1; ++xComparison)
            {
                for (int yComparison = y - 1; yComparison <= y + 1; ++yComparison)
                {
                    if (x == xComparison && y == yComparison)
                        continue;

                    int totalDist = Math.Abs(xComparison - x) + Math.Abs(yComparison - y);

                    if (!use8Way && totalDist != 1)
                        continue;

                    TileType topmostTile = GetTopmostTile(xComparison, yComparison);

                    if (topmostTile == TileType.Wall || topmostTile == TileType.HalfHighWall || topmostTile == TileType.Empty)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empty, Wall, SecretWall and HalfHighWall block movement; any other topmost tile type is
        /// walkable.
        /// </summary>
        public bool IsTraversable(int x, int y)
        {
            TileType topTile = GetTopmostTile(x, y);

            switch (topTile)
            {
                case TileType.Empty:
                case TileType.Wall:
                case TileType.SecretWall:
                case TileType.HalfHighWall:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Counts the eight neighbours whose topmost tile equals the type; the centre tile itself
        /// is not counted.
        /// </summary>
        public int CountSurroundingTilesOfType(int x, int y, TileType type)
        {
            int count = 0;

            for (int cx = x - 1; cx <= x + 1; ++cx)
            {
                for (int cy = y - 1; cy <= y + 1; ++cy)
                {
                    if (x == cx && y == cy)
                        continue;

                    if (GetTopmostTile(cx, cy) == type)
                        count++;
                }
            }

            return count;
        }

        
    }
}
