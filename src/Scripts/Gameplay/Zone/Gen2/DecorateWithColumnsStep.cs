using Mapgen.Common;
using UnityEngine;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class DecorateWithColumnsStep : Step
    {
        public TileSpawn Column;
        public int MinimumArea;

        public DecorateWithColumnsStep() : this(0)
        {
        }

        public DecorateWithColumnsStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var map = ctx.Map;
            var floorLayer = map.FindLayer("floor");
            var mapObject = ctx.GetData<MapObject>(Context.MAP_OBJECT);
            foreach (var cell in map.Cells)
            {
                if (cell == map.StartCell || cell == map.EndCell || cell.GetArea() < MinimumArea)
                {
                    continue;
                }

                var a = cell.Bounds.A;
                var b = cell.Bounds.B;
                foreach (var p in new[] { new Point(a.X + 2, a.Y + 2), new Point(b.X - 2, a.Y + 2), new Point(a.X + 2, b.Y - 2), new Point(b.X - 2, b.Y - 2) })
                {
                    if (map.GetTopmostTile(p.X, p.Y) != TileType.Floor || map.IsTileExcluded(p.X, p.Y) || cell.IsNearConnection(p.X, p.Y, 2))
                    {
                        continue;
                    }

                    floorLayer.DecorationHints.SetHint(p.X, p.Y, Column.TileId);
                    map.SetTileExcluded(p.X, p.Y, true);
                    var column = Column.Spawn(p.X, p.Y);
                    if (column != null)
                    {
                        column.SetLayer(ctx.GetData<int>(Context.LAYER), true);
                        column.transform.SetParent(mapObject.PropRoot.transform, true);
                    }
                }
            }

            return true;
        }
    }
}
