/*
 * Builds a cave-like tile map with a cellular automaton. A Board is seeded with random walls,
 * ringed with walls, and run through the parameter ruleset, with each rule producing a fresh
 * Board. The result is copied into one "floor" layer of a Map and split into a grid of rectangular
 * cells. It is then pruned so only the largest connected floor region stays open, and given start
 * and end points. The generator keeps the parameters of the current Generate call in a field that
 * the private steps read, and Generate returns null when no valid pair of exits can be placed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Mapgen.Common;

namespace Mapgen.CellularAutomata
{
    /// <summary>
    /// Rectangular grid of BoardEntry values stored row by row in one array; a new board starts
    /// with every entry Empty.
    /// </summary>
    public class Board
    {

        public int Width;
        public int Height;
        public BoardEntry[] _contents;

        public Board(int w, int h)
        {
            Width = w;
            Height = h;
            _contents = new BoardEntry[Width * Height];

            for (int i = 0; i < (Width * Height); ++i)
            {
                _contents[i] = BoardEntry.Empty;
            }
        }

        /// <summary>
        /// Row-major index: on a board 10 wide, (3, 2) maps to 3 + 2 * 10 = 23.
        /// </summary>
        public int GetOffset(int x, int y)
        {
            return x + y * Width;
        }

        /// <summary>
        /// Coordinates outside the board read as Wall, so rules and neighbour counts treat the edge
        /// as solid.
        /// </summary>
        public BoardEntry GetEntry(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                return BoardEntry.Wall;

            return _contents[GetOffset(x, y)];
        }

        /// <summary>
        /// No range check here, unlike GetEntry, so callers keep x and y inside the board.
        /// </summary>
        public void SetEntry(int x, int y, BoardEntry value)
        {
            _contents[GetOffset(x, y)] = value;
        }

        /// <summary>
        /// Counts entries of the given type in the square of side 2 * range + 1 around (px, py),
        /// skipping the centre. Off-board positions come back as Wall from GetEntry, so at a corner
        /// with range 1, five of the eight neighbours lie off the board and count as walls.
        /// </summary>
        public int GetCountInRange(int px, int py, BoardEntry type, int range)
        {
            int count = 0;

            for (int x = px - range; x <= px + range; ++x)
            {
                for (int y = py - range; y <= py + range; ++y)
                {
                    if (x == px && y == py)
                        continue;

                    if (GetEntry(x, y) == type)
                        ++count;
                }
            }

            return count;
        }
    }


    public class CellularAutomataGenerator
    {

        /// <summary>
        /// Set by Generate and read by every later step of the same run.
        /// </summary>
        private CellularAutomataParameters _params;
        private readonly System.Random _rand;

        public CellularAutomataGenerator(System.Random rand)
        {
            _rand = rand;
        }

        /// <summary>
        /// Order matters: the random seed fills the whole board, FillBounds then forces the outer
        /// ring to Wall, and only then are the rules applied, to a board whose edge is solid.
        /// </summary>
        public Map Generate(CellularAutomataParameters param)
        {
            _params = param;

            Board b = CreateInitialBoard();
            FillBounds(b);
            Board b1 = _params.Rules.Apply(b);

            return MakeMap(b1);
        }

        /// <summary>
        /// Maps Floor, Wall and Empty one-to-one onto tile types in a layer named "floor" at offset
        /// 0, which Map.InitExclusionMap later looks up by that name. Cells are built before
        /// pruning and exit placement because PlaceExits looks up the start and end cells; a null
        /// return passes straight out of Generate.
        /// </summary>
        private Map MakeMap(Board board)
        {
            Map m = new Map(board.Width, board.Height, MapType.CellularAutomata);

            MapLayer layer = new MapLayer(board.Width, board.Height);
            layer.Offset = 0.0F;
            layer.Name = "floor";

            for (int x = 0; x < board.Width; ++x)
            {
                for (int y = 0; y < board.Height; ++y)
                {
                    switch (board.GetEntry(x, y))
                    {
                        case BoardEntry.Floor:
                            layer.SetTile(x, y, TileType.Floor);
                            break;
                        case BoardEntry.Wall:
                            layer.SetTile(x, y, TileType.Wall);
                            break;
                        case BoardEntry.Empty:
                            layer.SetTile(x, y, TileType.Empty);
                            break;
                    }
                }
            }

            m.AddLayer(layer);
            m.Cells = GenerateCells(m);
            FillUnconnectedSpaces(m);
            if (!PlaceExits(m))
                return null;

            return m;
        }

        /// <summary>
        /// Tiles the map with cells of CellWidth by CellHeight, rounding the count up so the last
        /// row and column cover any remainder. For a width of 50 and CellWidth 16, ceil(50 / 16) =
        /// 4 columns start at 0, 16, 32 and 48, with end X clamped to 49, giving widths of 16, 16,
        /// 16 and 1. Ids run column by column, so id = x * nCellsY + y.
        /// </summary>
        private List<Cell> GenerateCells(Map m)
        {
            List<Cell> c = new List<Cell>();
            int nCellsX = (int)Math.Ceiling((float)m.Width / _params.CellWidth);
            int nCellsY = (int)Math.Ceiling((float)m.Height / _params.CellHeight);
            int cellId = 0;

            for (int x = 0; x < nCellsX; ++x)
            {
                int startX = x * _params.CellWidth;
                int endX = Math.Min(m.Width - 1, startX + _params.CellWidth);

                for (int y = 0; y < nCellsY; ++y)
                {
                    int startY = y * _params.CellHeight;
                    int endY = Math.Min(m.Height - 1, startY + _params.CellHeight);

                    Cell cell = new Cell();
                    cell.Id = cellId++;
                    cell.Bounds = new Mapgen.Common.Rect(startX, startY, endX - startX, endY - startY);

                    c.Add(cell);
                }
            }

            return c;
        }

        /// <summary>
        /// Each entry is Wall with probability SeedAmount, since NextDouble lies in [0, 1): 0 gives
        /// all floor, 1 or more gives all wall, and 0.45 gives about 45% walls.
        /// </summary>
        private Board CreateInitialBoard()
        {
            Board b = new Board(_params.AreaWidth, _params.AreaHeight);

            for (int x = 0; x < _params.AreaWidth; ++x)
            {
                for (int y = 0; y < _params.AreaHeight; ++y)
                {
                    BoardEntry value = (_rand.NextDouble() < _params.SeedAmount) ? BoardEntry.Wall : BoardEntry.Floor;
                    b.SetEntry(x, y, value);
                }
            }

            return b;
        }

        private void FillBounds(Board b)
        {
            for (int i = 0; i < b.Width; ++i)
            {
                b.SetEntry(i, 0, BoardEntry.Wall);
                b.SetEntry(i, b.Height - 1, BoardEntry.Wall);
            }

            for (int i = 0; i < b.Height; ++i)
            {
                b.SetEntry(0, i, BoardEntry.Wall);
                b.SetEntry(b.Width - 1, i, BoardEntry.Wall);
            }
        }

        /// <summary>
        /// Candidate exits are floor tiles at least 6 tiles in from every edge, shuffled with the
        /// generator's Random. The first becomes the start. Later candidates are dropped until one
        /// lies at a distance of 20 or more from it, and the method fails when there are fewer than
        /// two candidates or none is far enough.
        /// </summary>
        private bool PlaceExits(Map m)
        {
            List<Point> points = new List<Point>();
            for (int x = 6; x < m.Width - 6; ++x)
            {
                for (int y = 6; y < m.Height - 6; ++y)
                {
                    if (m.Layers[0].GetTile(x, y) == TileType.Floor)
                    {
                        points.Add(new Point(x, y));
                    }
                }
            }

            points.Shuffle(_rand);
            if (points.Count < 2)
                return false;
            Point p1 = points[0];
            points.RemoveAt(0);
            Point p2 = points[0];

            while (Point.Distance(p1, p2) < 20.0F)
            {
                points.RemoveAt(0);
                if (points.Count == 0)
                    return false;
                p2 = points[0];
            }

            // Clearing happens after FillUnconnectedSpaces, so these discs of radius 5 may turn
            // wall back into floor around each exit.
            ClearSpaceAround(m, p1, 5);
            ClearSpaceAround(m, p2, 5);
            m.StartingPosition = p1;
            m.EndingPosition = p2;

            // If more than one cell's bounds contain a point, the later cell in the list is kept.
            foreach (Cell cell in m.Cells)
            {
                if (cell.Bounds.ContainsPoint(p1))
                    m.StartCell = cell;
                if (cell.Bounds.ContainsPoint(p2))
                    m.EndCell = cell;
            }

            return true;
        }

        /// <summary>
        /// Wall tiles start out as seen and every other tile as unseen; each pass floods from the
        /// first unseen tile and records the region it reaches. Regions are sorted largest first,
        /// so removing the head keeps the biggest open area, and every smaller one is turned into
        /// wall.
        /// </summary>
        private void FillUnconnectedSpaces(Map m)
        {
            MapLayer layer = m.Layers[0];
            List<Point> seen = new List<Point>();
            List<Point> unseen = new List<Point>();
            List<List<Point>> areas = new List<List<Point>>();

            for (int x = 0; x < layer.Width; ++x)
            {
                for (int y = 0; y < layer.Height; ++y)
                {
                    if (layer.GetTile(x, y) == TileType.Wall)
                        seen.Add(new Point(x, y));
                    else
                        unseen.Add(new Point(x, y));
                }
            }

            while (unseen.Count > 0)
            {
                List<Point> area = FloodFillFrom(m, unseen[0], seen, unseen, layer);
                areas.Add(area);
            }

            areas.Sort(delegate(List<Point> a, List<Point> b)
            {
                return b.Count.CompareTo(a.Count);
            });

            // Largest area should not be filled
            areas.RemoveAt(0);

            foreach (List<Point> area in areas)
            {
                foreach (Point p in area)
                {
                    layer.SetTile(p.X, p.Y, TileType.Wall);
                }
            }
        }

        private List<Point> FloodFillFrom(Map m, Point start, List<Point> seen, List<Point> unseen, MapLayer layer)
        {
            List<Point> area = new List<Point>();
            FloodFill(m, area, start, seen, unseen, layer);
            return area;
        }

        /// <summary>
        /// Recursive four-way flood over Floor tiles. A tile joins the area only while it is still
        /// in unseen, and it moves to seen as it joins, which stops the same tile being taken twice
        /// from different neighbours.
        /// </summary>
        private void FloodFill(Map m, List<Point> area, Point point, List<Point> seen, List<Point> unseen, MapLayer layer)
        {
            if (point.X < 0 || point.Y < 0 || point.X >= m.Width || point.Y >= m.Height)
                return;

            if (layer.GetTile(point.X, point.Y) != TileType.Floor)
                return;

            if (area.Contains(point))
                return;

            if (seen.Contains(point))
                return;

            if (unseen.Contains(point))
            {
                unseen.Remove(point);
                seen.Add(point);
                area.Add(point);

                FloodFill(m, area, new Point(point.X - 1, point.Y), seen, unseen, layer);
                FloodFill(m, area, new Point(point.X + 1, point.Y), seen, unseen, layer);
                FloodFill(m, area, new Point(point.X, point.Y - 1), seen, unseen, layer);
                FloodFill(m, area, new Point(point.X, point.Y + 1), seen, unseen, layer);
            }
        }

        /// <summary>
        /// Tests every tile of the map against the radius rather than only the square around p;
        /// tiles whose Point.Distance from p is no greater than radius become Floor in the first
        /// layer.
        /// </summary>
        private void ClearSpaceAround(Map m, Point p, int radius)
        {
            for (int i = 0; i < m.Width; ++i)
            {
                for (int j = 0; j < m.Height; ++j)
                {
                    Point cur = new Point(i, j);
                    if (Point.Distance(p, cur) <= radius)
                        m.Layers[0].SetTile(i, j, TileType.Floor);
                }
            }
        }

    }
}
