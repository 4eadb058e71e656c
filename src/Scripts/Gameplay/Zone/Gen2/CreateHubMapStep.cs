/*
 * Builds the hub map with a HubBuilder seeded by both random sources and the zone info. It
 * registers the map as the current map and a zone floor, and stores the builder under the builder
 * key so the hub transitions step can use it later.
 */
namespace Alsatix.Monocles.Gen2
{
    public class CreateHubMapStep : Step
    {
        public CreateHubMapStep() : this(0)
        {
        }

        public CreateHubMapStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var info = ctx.GetData<ZoneInfo>("info");
            var hubBuilder = new HubBuilder(ctx.Rand, ctx.AuthRand, info);
            ctx.Map = hubBuilder.Build();
            ctx.Map.Layer = (int) ctx.GetData<ZoneLayer>("layer");
            gen.Zone.Floors.Add(ctx.Map);

            ctx.Data["builder"] = hubBuilder;
            return true;
        }
    }
}
