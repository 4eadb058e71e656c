/*
 * Adds a roof layer one row taller than the floor layer unless one already exists, letting the
 * tileset's roof tiler choose each roof tile from the floor layout. Roof row 0 gets a back wall
 * above every wall in the floor's bottom row, and each higher roof row y holds the tiler's result
 * for floor row y-1. Floor tiles under a roof tile have their hints replaced with the tileset's
 * under-ceiling floor or wall tile.
 */
using Mapgen.Common;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class CreateRoofLayerIfNecessaryStep : Step
    {
        public CreateRoofLayerIfNecessaryStep(int priority) : base(priority)
        {
        }

        public CreateRoofLayerIfNecessaryStep() : this(0)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (ctx.Map.FindLayer("roof") != null)
            {
                return true;
            }

            var tilemapStr = ctx.GetData<string>("tilemap");
            var tileset = Catalog<Tileset>.GetEntryByName(tilemapStr);
            var roofTiler = tileset.RoofTiler;

            var floorLayer = ctx.Map.FindLayer("floor");
            // The extra row is needed because roof row y holds the result for floor row y-1, so
            // the top floor row lands one row higher.
            var roofLayer = new MapLayer(floorLayer.Width, floorLayer.Height + 1);
            roofLayer.Offset = -0.000002f;
            roofLayer.Name = "roof";
            roofLayer.DecorationHints = new DecorationHints(roofLayer.Width, roofLayer.Height);

            for (var x = 0; x < roofLayer.Width; ++x)
            {
                // Only bottom-row walls get a back wall; every other tile in roof row 0 keeps the
                // new layer's default.
                if (floorLayer.GetTile(x, 0) == TileType.Wall)
                {
                    roofLayer.SetTile(x, 0, TileType.Floor);
                    roofLayer.DecorationHints.SetHint(x, 0, roofTiler.GetBackWall());
                }
                for (var y = 1; y < roofLayer.Height; ++y)
                {
                    var hint = roofTiler.GetTile(x, y - 1, floorLayer);
                    // A hint of -1 from the tiler means no roof here. Any other hint counts as
                    // roof and is stored as a floor tile on this layer.
                    var isWall = hint != -1;
                    roofLayer.DecorationHints.SetHint(x, y, hint);
                    roofLayer.SetTile(x, y, isWall ? TileType.Floor : TileType.Empty);

                    if (isWall)
                    {
                            // The floor tile checked here is in row y, the same row as this roof
                            // tile, not the row y-1 that the hint came from. Floor tiles that are
                            // neither floor nor wall keep their hints.
                            switch (floorLayer.GetTile(x, y))
                            {
                                case TileType.Floor:
                                    floorLayer.DecorationHints.SetHint(x, y, tileset.UnderCeilingFloorTile);
                                    break;
                                case TileType.Wall:
                                    floorLayer.DecorationHints.SetHint(x, y, tileset.UnderCeilingWallTile);
                                    break;
                            }
                    }
                }
            }

            ctx.Map.AddLayer(roofLayer);
            return true;
        }
    }
}
