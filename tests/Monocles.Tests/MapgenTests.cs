using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.Monocles;
using Mapgen.CellularAutomata;
using Mapgen.Common;
using Mapgen.DorteVex;
using Mapgen.Generators.JoinRoom;
using Mapgen.SectionedMap;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class MapgenTests
    {
        private static Map CaveMap(int seed)
        {
            var param = new CellularAutomataParameters { SeedAmount = 0.45f, AreaWidth = 60, AreaHeight = 40, CellWidth = 10, CellHeight = 10, Rules = new Ruleset() };
            param.Rules.AddRule(new Rule { Range = 1, R1 = 4, R1Type = BoardEntry.Floor, R2 = 4, R2Type = BoardEntry.Wall }, 4);
            return new CellularAutomataGenerator(new Random(seed)).Generate(param);
        }

        private static DorteVexParameters RoomParams(int width, int height, int rooms)
        {
            return new DorteVexParameters { AreaWidth = width, AreaHeight = height, RoomSeeds = rooms, RoomStartingSize = 2 };
        }

        private static Map JoinRoomMap(int seed)
        {
            var rand = new Random(seed);
            var ranges = new JoinRoomParameters { NumRooms = new IntRange(3, 5), RoomArea = new IntRange(40, 60), HiddenRoomArea = new IntRange(10, 20), NumHiddenPassages = new IntRange(0, 1), NumHiddenRooms = new IntRange(0, 1) };
            return new JoinRoomGenerator(rand).Generate(new RealizedJoinRoomParameters(ranges, rand));
        }

        private static Map SectionedMap(int seed, int cols = 4, int rows = 3)
        {
            var param = new SectionedMapParameters { NumCols = cols, NumRows = rows, SectionWidth = 12, SectionHeight = 12, CellWidth = 12, CellHeight = 12, SectionFolders = new List<string> { "Mods/base/zones/01_dungeon/sections" } };
            return new SectionedMapGenerator(new Random(seed)).Generate(param);
        }

        private static void AssertExitsOnFloor(Map map, int width, int height)
        {
            Assert.Equal((width, height), (map.Width, map.Height));
            Assert.Equal(TileType.Floor, map.GetTopmostTile(map.StartingPosition.X, map.StartingPosition.Y));
            Assert.Equal(TileType.Floor, map.GetTopmostTile(map.EndingPosition.X, map.EndingPosition.Y));
        }

        private static void AssertSameMap(Map a, Map b)
        {
            Assert.Equal(a.StartingPosition, b.StartingPosition);
            Assert.Equal(a.EndingPosition, b.EndingPosition);
            Assert.Equal(a.Layers.Select(l => l.Tiles), b.Layers.Select(l => l.Tiles));
        }

        // An enemy at `from` following the flow field towards `to` gets there over walkable tiles.
        private static void AssertFlowLeads(Map map, Point from, Point to)
        {
            var flow = new DijkstraMap(map);
            flow.UpdateWeights(to.X, to.Y);
            var at = from;
            for (var steps = 0; !at.Equals(to); steps++)
            {
                var next = flow.GetLowestNeighbor(at.X, at.Y);
                Assert.True(steps < 100 && next != null && map.IsTraversable(next.x, next.y));
                at = new Point(next.x, next.y);
            }
        }

        [Fact]
        public void CellularAutomataMapLeadsFromStartToEnd()
        {
            var map = CaveMap(1);

            AssertExitsOnFloor(map, 60, 40);
            AssertFlowLeads(map, map.EndingPosition, map.StartingPosition);
            AssertSameMap(map, CaveMap(1));
        }

        [Fact]
        public void CellularAutomataMapTooSmallForFarApartExitsIsNone()
        {
            var param = new CellularAutomataParameters { SeedAmount = 0.45f, AreaWidth = 24, AreaHeight = 24, CellWidth = 10, CellHeight = 10, Rules = new Ruleset() };
            param.Rules.AddRule(new Rule { Range = 1, R1 = 4, R1Type = BoardEntry.Floor, R2 = 4, R2Type = BoardEntry.Wall }, 4);

            Assert.Null(new CellularAutomataGenerator(new Random(1)).Generate(param));
        }

        [Fact]
        public void DorteVexMapConnectsStartCellToEndCell()
        {
            var map = new DorteVexGenerator(new Random(3)).Generate(RoomParams(60, 40, 8));

            AssertExitsOnFloor(map, 60, 40);
            Assert.True(map.StartCell.Bounds.ContainsPoint(map.StartingPosition) && map.EndCell.Bounds.ContainsPoint(map.EndingPosition));
            var graph = new MapGraph();
            graph.AddMap(map);
            var solver = new DijkstraSolver();
            solver.Initialize(graph.Nodes);
            var path = solver.Solve(graph.NodeForCell(map.StartCell), graph.NodeForCell(map.EndCell));
            Assert.Equal(map.StartCell, path[0].GetData<Cell>("cell"));
            Assert.Equal(map.EndCell, path[path.Count - 1].GetData<Cell>("cell"));
            for (var i = 1; i < path.Count; i++)
            {
                Assert.NotNull(path[i - 1].GetData<Cell>("cell").GetConnectionTo(path[i].GetData<Cell>("cell")));
            }
            AssertSameMap(map, new DorteVexGenerator(new Random(3)).Generate(RoomParams(60, 40, 8)));
        }

        [Fact]
        public void DorteVexGivesNoMapWhenARoomCannotBeJoined()
        {
            var run = Task.Run(() => new DorteVexGenerator(new Random(0)).Generate(RoomParams(40, 30, 12)));

            Assert.True(run.Wait(TimeSpan.FromSeconds(20)));
            Assert.Null(run.Result);
        }

        [Fact]
        public void DorteVexParametersRefuseRoomsOutsideTheArea()
        {
            var param = RoomParams(60, 40, 8);
            param.InvalidAreas.Add(new Rect(10, 10, 10, 10));

            Assert.True(param.ViolatesBounds(new Rect(55, 5, 10, 5)));
            Assert.True(param.ViolatesBounds(new Rect(12, 12, 3, 3)));
            Assert.False(param.ViolatesBounds(new Rect(30, 20, 5, 5)));
        }

        [Fact]
        public void MapGraphFindsTheShortestWayBetweenCells()
        {
            var map = new Map(10, 10, MapType.DorteVex);
            for (var i = 0; i < 4; i++)
            {
                map.Cells.Add(new Cell { Id = i, Bounds = new Rect(0, 0, 3, 3) });
            }
            foreach (var (a, b) in new[] { (0, 1), (1, 2), (0, 2) })
            {
                var connection = new Connection { A = map.Cells[a], B = map.Cells[b] };
                map.Cells[a].Connections.Add(connection);
                map.Cells[b].Connections.Add(connection);
            }
            var graph = new MapGraph();
            graph.AddMap(map);
            var solver = new DijkstraSolver();
            solver.Initialize(graph.Nodes);

            var path = solver.Solve(graph.NodeForCell(map.Cells[0]), graph.NodeForCell(map.Cells[2]));

            Assert.Equal(new[] { map.Cells[0], map.Cells[2] }, path.Select(n => n.GetData<Cell>("cell")));
            // The fourth cell has no connection: no way leads to it
            Assert.Null(solver.Solve(graph.NodeForCell(map.Cells[0]), graph.NodeForCell(map.Cells[3])));
        }

        [Fact]
        public void RandomPositionInARectKeepsTheWallRangeOnEachSide()
        {
            var rand = new Random(0);
            var rect = new Rect(0, 0, 6, 6);
            var xs = Enumerable.Range(0, 200).Select(_ => rect.GetRandomPosition(rand, 1).X).Distinct().OrderBy(x => x);

            Assert.Equal(new[] { 1, 2, 3, 4 }, xs);
            Assert.Equal(new Point(1, 1), new Rect(0, 0, 3, 3).GetRandomPosition(rand, 1));
        }

        [Fact]
        public void JoinRoomMapHasAllRoomsJoinedInsideItsBorder()
        {
            var map = JoinRoomMap(1);

            var flow = new DijkstraMap(map);
            var floor = Enumerable.Range(0, map.Width * map.Height).Select(i => new Point(i % map.Width, i / map.Width))
                .Where(p => map.GetTopmostTile(p.X, p.Y) != TileType.Empty).ToList();
            flow.UpdateWeights(floor[0].X, floor[0].Y);
            Assert.All(floor, p => Assert.True(flow.GetWeight(p.X, p.Y) < DijkstraMap.MAX_WEIGHT));
            Assert.All(floor, p => Assert.True(p.X > 0 && p.Y > 0 && p.X < map.Width - 1 && p.Y < map.Height - 1));
            AssertSameMap(map, JoinRoomMap(1));
        }

        [Fact]
        public void JoinRoomOriginsPutTheDoorWhereTheRoomsOwnDoorsGo()
        {
            var room = new Mapgen.Generators.JoinRoom.Room(0, 5, 4);
            var door = new Point(10, 10);

            // A door on a 5 wide wall stands 1 to 3 tiles from its start, as GetRandomDoorPos places them
            Assert.Equal(new[] { 7, 8, 9 }, room.GetPotentialOrigins(door, Direction.North).Select(o => o.X).OrderBy(x => x));
            Assert.Equal(new[] { 8, 9 }, room.GetPotentialOrigins(door, Direction.West).Select(o => o.Y).OrderBy(y => y));
        }

        [Fact]
        public void SectionedMapLeadsFromStartToEnd()
        {
            TestEnv.UseRepoRoot();
            var map = SectionedMap(1);

            AssertExitsOnFloor(map, 48, 36);
            Assert.NotNull(map.StartCell);
            AssertFlowLeads(map, map.EndingPosition, map.StartingPosition);
            AssertSameMap(map, SectionedMap(1));
        }

        [Fact]
        public void SectionedMapOnAGridTooSmallForItsPathEnds()
        {
            TestEnv.UseRepoRoot();
            // On 2x2 sections seed 0 draws a main path of 5 sections, one more than the grid holds, and seed 17 one of all 4
            var run = Task.Run(() => new[] { 0, 17 }.Select(seed => SectionedMap(seed, 2, 2)).ToList());

            Assert.True(run.Wait(TimeSpan.FromSeconds(20)));
            Assert.Null(run.Result[0]);
            AssertExitsOnFloor(run.Result[1], 24, 24);
        }

        [Fact]
        public void HubMapStartsOnFloorInsideTheAirshipWalls()
        {
            TestEnv.UseRepoRoot();
            var map = new HubBuilder(new Random(0), new Random(0), null).Build();

            Assert.Equal((MapType.Hub, 24, 16), (map.MapType, map.Width, map.Height));
            Assert.Equal(TileType.Floor, map.GetTopmostTile(map.StartingPosition.X, map.StartingPosition.Y));
            Assert.Equal(TileType.Wall, map.GetTopmostTile(0, map.StartingPosition.Y));
            Assert.Equal(TileType.Wall, map.FindLayer("walls").GetTile(map.Width - 1, 0));
        }

        [Fact]
        public void MapObjectPivotIsReadWithItsDecimalPointInAnyLocale()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var pivot = new CustomObjectProperties { pivot_x = "0.5", pivot_y = "0.25" }.GetPivot();
                Assert.Equal((0.5f, 0.25f), (pivot.x, pivot.y));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ZoneDebugGraphJoinsEachFloorToTheNextByStairs()
        {
            var zone = new Zone();
            for (var floor = 0; floor < 3; floor++)
            {
                var map = CaveMap(floor);
                map.Layer = 9 + floor;
                zone.Floors.Add(map);
            }
            try
            {
                Environment.CurrentDirectory = Directory.CreateTempSubdirectory().FullName;
                ZoneDebugPrinter.WriteDebugOutput(zone, 7);
                var stairs = File.ReadAllLines("map_graph.gv").Where(l => l.Contains("stairs")).ToList();
                Assert.Equal(2, stairs.Count);
                Assert.StartsWith($"\tcell1_{zone.Floors[1].EndCell.Id} -- cell2_{zone.Floors[2].StartCell.Id} ", stairs[1]);
            }
            finally
            {
                TestEnv.UseRepoRoot();
            }
        }
    }
}
