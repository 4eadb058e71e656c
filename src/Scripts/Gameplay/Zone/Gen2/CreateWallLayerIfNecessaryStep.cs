using Mapgen.Common;

namespace Alsatix.Monocles.Gen2
{
    public class CreateWallLayerIfNecessaryStep : Step
    {

        public CreateWallLayerIfNecessaryStep() : this(0)
        {
        }

        public CreateWallLayerIfNecessaryStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (ctx.Map.FindLayer("walls") != null)
            {
                return true;
            }

            var floorLayer = ctx.Map.FindLayer("floor");
            var wallLayer = new MapLayer(floorLayer.Width, floorLayer.Height);
            wallLayer.Name = "walls";

            for (var x = 0; x < wallLayer.Width; ++x)
            {
                for (var y = 0; y < wallLayer.Height; ++y)
                {
                    if (floorLayer.GetTile(x, y) == TileType.Wall)
                    {
                        wallLayer.SetTile(x, y, TileType.Wall);
                        wallLayer.DecorationHints.SetHint(x, y, floorLayer.DecorationHints.GetHint(x, y));
                    }
                }
            }

            ctx.Map.AddLayer(wallLayer);
            return true;
        }
    }
}
