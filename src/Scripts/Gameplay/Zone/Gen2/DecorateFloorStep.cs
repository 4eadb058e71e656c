using System.Collections.Generic;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class DecorateFloorStep : Step
    {
        public List<RandomTile> Tiles;

        public DecorateFloorStep() : this(0)
        {
        }

        public DecorateFloorStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var floorLayer = ctx.Map.FindLayer("floor");
            for (var x = 0; x < floorLayer.Width; ++x)
            {
                for (var y = 0; y < floorLayer.Height; ++y)
                {
                    var type = floorLayer.GetTile(x, y);
                    var randomTile = Tiles.Find(t => t.Type == type);
                    floorLayer.DecorationHints.SetHint(x, y, randomTile == null ? -1 : randomTile.GetTile(ctx.Rand));
                }
            }

            return true;
        }
    }
}
