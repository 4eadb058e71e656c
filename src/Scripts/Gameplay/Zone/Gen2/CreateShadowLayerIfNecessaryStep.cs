/*
 * Adds a shadow layer the size of the floor layer unless one already exists. Each floor tile gets
 * a shadow chosen by the tileset's shadow mapper from the floor decoration hint in the next row
 * (y+1). Non-floor tiles and the top floor row get no shadow.
 */
using Mapgen.Common;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class CreateShadowLayerIfNecessaryStep : Step
    {
        public CreateShadowLayerIfNecessaryStep(int priority) : base(priority)
        {
        }

        public CreateShadowLayerIfNecessaryStep() : this(0)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (ctx.Map.FindLayer("shadow") != null)
            {
                return true;
            }

            var tilemapStr = ctx.GetData<string>("tilemap");
            var tileset = Catalog<Tileset>.GetEntryByName(tilemapStr);
            var shadowMapper = tileset.ShadowMapper;

            var floorLayer = ctx.Map.FindLayer("floor");
            var shadowLayer = new MapLayer(floorLayer.Width, floorLayer.Height);
            shadowLayer.Offset = -0.000001f;
            shadowLayer.Name = "shadow";
            shadowLayer.DecorationHints = new DecorationHints(shadowLayer.Width, shadowLayer.Height);

            for (var x = 0; x < shadowLayer.Width; ++x)
            {
                for (var y = 0; y < shadowLayer.Height; ++y)
                {
                    var type = floorLayer.GetTile(x, y);
                    // The top row has no row y+1 to read, so it is left empty. E.g. on a floor 40
                    // high, row 39 always stays empty.
                    if (type != TileType.Floor ||
                        y >= floorLayer.Height - 1) 
                    {
                        shadowLayer.SetTile(x, y, TileType.Empty);
                        shadowLayer.DecorationHints.SetHint(x, y, -1);
                        continue;
                    }

                    var bottomHint = floorLayer.DecorationHints.GetHint(x, y + 1);
                    shadowLayer.DecorationHints.SetHint(x, y, shadowMapper.GetShadow(bottomHint));
                    // A -1 hint in the next row makes this shadow tile empty; any other hint makes
                    // it a floor tile carrying the mapped shadow hint.
                    shadowLayer.SetTile(x, y, bottomHint == -1 ? TileType.Empty : TileType.Floor);
                }
            }

            ctx.Map.AddLayer(shadowLayer);
            return true;
        }
    }
}
