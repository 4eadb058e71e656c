/*
 * Builds a boss map with the DorteVex generator, using fixed parameters for a 30×30 area grown
 * from one seed room. The map's first cell becomes both the start cell and the end cell.
 */
using Mapgen.Common;
using Mapgen.DorteVex;

namespace Alsatix.Monocles.Gen2
{
    public class CreateDorteVexBossMapStep : Step
    {
        public CreateDorteVexBossMapStep() : this(0)
        {
        }

        public CreateDorteVexBossMapStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var parameters = new DorteVexParameters
            {
                AreaWidth = 30,
                AreaHeight = 30,
                RoomSeeds = 1,
                RoomStartingSize = 1
            };

            var mapGen = new DorteVexGenerator(ctx.Rand);
            // Unlike the non-boss steps, there is no retry: the generator's result is used
            // directly.
            var map = mapGen.Generate(parameters);

            map.IsBossMap = true;
            map.StartCell = map.Cells[0];
            // Start is 3 rows up from the bottom and end is 6 rows below the top, both at the
            // horizontal middle. E.g. a map 30 high puts the end at y=24.
            map.StartingPosition = new Point(map.Width / 2, 3);
            map.EndCell = map.Cells[0];
            map.EndingPosition = new Point(map.Width / 2, map.Height - 6);
            map.Layer = (int)ctx.GetData<ZoneLayer>("layer");
            ctx.Map = map;
            gen.Zone.Floors.Add(map);

            map.InitExclusionMap();

            return true;

        }
    }

}
