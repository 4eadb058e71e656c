using Mapgen.Common;

namespace Alsatix.Monocles.Gen2
{
    public class ExcludeRegionAroundStart : Step
    {
        public int Radius;

        public ExcludeRegionAroundStart() : this(0)
        {
        }

        public ExcludeRegionAroundStart(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var map = ctx.Map;
            var start = map.StartingPosition;
            for (var x = start.X - Radius; x <= start.X + Radius; ++x)
            {
                for (var y = start.Y - Radius; y <= start.Y + Radius; ++y)
                {
                    if (x >= 0 && y >= 0 && x < map.Width && y < map.Height && Point.Distance(start, new Point(x, y)) <= Radius)
                    {
                        map.SetTileExcluded(x, y, true);
                    }
                }
            }

            return true;
        }
    }
}
