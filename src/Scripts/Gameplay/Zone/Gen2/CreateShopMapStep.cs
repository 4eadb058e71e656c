/*
 * Builds a fixed 20×40 shop map from three stacked rooms: a 10×10 upper room, a 20×20 middle room
 * and a 10×10 lower room, each flagged to exclude large props. Each room's border is drawn as wall
 * and its inside as floor. Two four-tile openings are then carved to floor, one joining upper to
 * middle and one joining middle to lower. Start is the centre of the upper room and end is the
 * centre of the lower room.
 */
using System.Collections.Generic;
using Mapgen.Common;

namespace Alsatix.Monocles.Gen2
{
    public class CreateShopMapStep : Step
    {
        public CreateShopMapStep() : this(0)
        {
        }

        public CreateShopMapStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var map = new Map(20, 40, MapType.DorteVex);
            var layer = new MapLayer(20, 40);
            map.AddLayer(layer);

            var upperCell = new Cell();
            upperCell.Bounds = new Rect(5, 0, 10, 10);
            upperCell.ExtraInfo["no_large_props"] = true;
            map.Cells.Add(upperCell);
            var middleCell = new Cell();
            // The middle room starts at row 9 and the lower room at row 28, which are the rows
            // holding the connection points, so each opening lies on that room's top edge.
            middleCell.Bounds = new Rect(0, 9, 20, 20);
            middleCell.ExtraInfo["no_large_props"] = true;
            map.Cells.Add(middleCell);
            var lowerCell = new Cell();
            lowerCell.Bounds = new Rect(5, 28, 10, 10);
            lowerCell.ExtraInfo["no_large_props"] = true;
            map.Cells.Add(lowerCell);

            var connections = new List<Connection>();
            var upperConnection = new Connection();
            upperConnection.A = upperCell;
            upperConnection.B = middleCell;
            // Points x=8 through 11 on row 9 form the opening between the upper and middle rooms.
            upperConnection.Points.AddRange(new[] {new Point(8, 9), new Point(9, 9), new Point(10, 9), new Point(11, 9)});
            // Each connection is added to both of its cells and to the local list that is used
            // below to carve the openings.
            upperCell.Connections.Add(upperConnection);
            middleCell.Connections.Add(upperConnection);
            connections.Add(upperConnection);

            var lowerConnection = new Connection();
            lowerConnection.A = middleCell;
            lowerConnection.B = lowerCell;
            // Points x=8 through 11 on row 28 form the opening between the middle and lower rooms.
            lowerConnection.Points.AddRange(new[] { new Point(8, 28), new Point(9, 28), new Point(10, 28), new Point(11, 28) });
            middleCell.Connections.Add(lowerConnection);
            lowerCell.Connections.Add(lowerConnection);
            connections.Add(lowerConnection);
            

            map.StartingPosition = upperCell.GetCenter();
            map.EndingPosition = lowerCell.GetCenter();

            layer.Name = "floor";
            foreach (var cell in map.Cells)
            {
                var bounds = cell.Bounds;
                for (var x = bounds.A.X; x <= bounds.B.X; ++x)
                {
                    // Columns run from A.X to B.X inclusive, and rows from A.Y to A.Y + Height
                    // inclusive.
                    for (var y = bounds.A.Y; y <= bounds.A.Y + bounds.Height; ++y)
                    {
                        // Tiles on the room's edge columns, its first row and its B.Y row become
                        // wall. Where rooms overlap, a later room overwrites tiles already written
                        // by an earlier one.
                        if (x == bounds.A.X || x == bounds.B.X || y == bounds.A.Y || y == bounds.B.Y)
                        {
                            layer.SetTile(x, y, TileType.Wall);
                        }
                        else
                        {
                            layer.SetTile(x, y, TileType.Floor);
                        }
                    }
                }
            }

            // Carving after every room is drawn keeps the openings as floor even where a later
            // room wrote wall over them.
            foreach (var connection in connections)
            {
                foreach (var point in connection.Points)
                {
                    layer.SetTile(point.X, point.Y, TileType.Floor);
                }
            }

            map.Layer = (int) ctx.GetData<ZoneLayer>("layer");

            ctx.Map = map;
            gen.Zone.Floors.Add(map);
            return true;
        }
    }
}
