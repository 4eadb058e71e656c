/*
 * Builds a fixed 50×50 boss arena: one floor layer holding a circle of floor inside walls, with a
 * single cell that covers the whole map. It installs the arena as the context's current map and
 * adds it to the zone's floors.
 */
using Mapgen.Common;
using Vizier;
using UnityEngine;

namespace Alsatix.Monocles.Gen2
{
    public class CreateCellularAutomataBossMapStep : Step
    {
        public CreateCellularAutomataBossMapStep() : this(0)
        {
        }

        public CreateCellularAutomataBossMapStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var map = new Map(50, 50, MapType.CellularAutomata);
            var layer = new MapLayer(50, 50);
            layer.Name = "floor";

            var selfVec = new Vector3(layer.Width/2.0f, layer.Height/2.0f);
            for (var x = 0; x < layer.Width; ++x)
            {
                for (var y = 0; y < layer.Height; ++y)
                {
                    var thisVec = new Vector3(x, y);
                    var dist = (thisVec - selfVec).magnitude;
                    // Tiles within 22 units of the centre (25,25) become floor. E.g. (25,3) is 22
                    // away and is floor, while (25,2) is 23 away and is wall.
                    layer.SetTile(x, y, dist <= 22 ? TileType.Floor : TileType.Wall);
                }
            }

            map.AddLayer(layer);
            map.IsBossMap = true;
            // Start is at (25,10) and end is at (25,40). Each is 15 units from the centre, so both
            // lie inside the floor circle.
            map.StartingPosition = new Point(map.Width/2, 10);
            map.EndingPosition = new Point(map.Width/2, map.Height - 10);
            var firstCell = new Cell();
            firstCell.Id = 0;
            firstCell.Bounds = new Mapgen.Common.Rect(0, 0, 50, 50);
            map.Cells.Add(firstCell);
            // The only cell serves as both the start cell and the end cell.
            map.StartCell = map.Cells[0];
            map.EndCell = map.Cells[0];
            // The layer key holds a ZoneLayer, which is stored on the map as its integer value.
            map.Layer = (int) ctx.GetData<ZoneLayer>("layer");
            ctx.Map = map;
            gen.Zone.Floors.Add(map);

            map.InitExclusionMap();

            return true;
        }
    }
}
