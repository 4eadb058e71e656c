/*
 * Generates the current map with the DorteVex generator from the parameters under the params key,
 * trying up to ten times. It then adds the map to the zone floors, sets its layer and makes it the
 * context's map.
 */
using Mapgen.Common;
using Mapgen.DorteVex;

namespace Alsatix.Monocles.Gen2
{
    public class CreateDorteVexMapStep : Step
    {
        public CreateDorteVexMapStep() : this(0)
        {
        }

        public CreateDorteVexMapStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var parameters = ctx.GetData<DorteVexParameters>("params");

            var mapGen = new DorteVexGenerator(ctx.Rand);

            Map map = null;
            for (var i = 0; i < 10; ++i)
            {
                map = mapGen.Generate(parameters);
                if (map != null)
                {
                    break;
                }
            }

            // If all ten tries return null, the step fails and nothing is registered.
            if (map == null)
            {
                return false;
            }

            // Unlike the cellular automata step, this one does not set up an exclusion map.
            gen.Zone.Floors.Add(map);
            map.Layer = (int) ctx.GetData<ZoneLayer>("layer");
            ctx.Map = map;
            return map != null;

        }
    }

}
