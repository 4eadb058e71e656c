/*
 * Generates the current map with the cellular automata generator, using the parameters stored
 * under the params key. It retries up to ten times while the generator returns null.
 */
using Mapgen.CellularAutomata;
using Mapgen.Common;

namespace Alsatix.Monocles.Gen2
{
    public class CreateCellularAutomataMapStep : Step
    {
        public CreateCellularAutomataMapStep() : this(0)
        {
        }

        public CreateCellularAutomataMapStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var parameters = ctx.GetData<CellularAutomataParameters>("params");

            var mapGen = new CellularAutomataGenerator(ctx.Rand);

            Map map = null;
            for (var i = 0; i < 10; ++i)
            {
                map = mapGen.Generate(parameters);
                if (map != null)
                {
                    break;
                }
            }

            // After ten null results the step fails, and neither the zone nor the context has been
            // changed.
            if (map == null)
            {
                return false;
            }

            // On success the map is added to the zone floors, tagged with the zone layer, made the
            // context's map, and given its exclusion map.
            gen.Zone.Floors.Add(map);

            map.Layer = (int) ctx.GetData<ZoneLayer>("layer");
            ctx.Map = map;

            map.InitExclusionMap();
            return map != null;
        }
    }
}
