/*
 * Generates the current map with the sectioned map generator from the params key, trying up to ten
 * times. It then registers the map as a zone floor on the context's layer and as the current map.
 */
using Mapgen.Common;
using Mapgen.SectionedMap;

namespace Alsatix.Monocles.Gen2
{
    public class CreateSectionedMapStep : Step
    {
        public CreateSectionedMapStep() : this(0)
        {
        }

        public CreateSectionedMapStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var parameters = ctx.GetData<SectionedMapParameters>("params");

            // The shared random source is used, so the layout follows from the seed.
            var mapGen = new SectionedMapGenerator(ctx.Rand);

            Map map = null;
            for (var i = 0; i < 10; ++i)
            {
                map = mapGen.Generate(parameters);
                if (map != null)
                {
                    break;
                }
            }

            // After ten null results the step fails and no map is registered.
            if (map == null)
            {
                return false;
            }

            gen.Zone.Floors.Add(map);
            map.Layer = (int) ctx.GetData<ZoneLayer>("layer");
            ctx.Map = map;
            return map != null;

        }
    }
}
