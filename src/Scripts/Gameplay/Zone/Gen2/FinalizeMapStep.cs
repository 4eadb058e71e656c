using BetterTags;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class FinalizeMapStep : Step
    {

        public FinalizeMapStep() : this(0)
        {
        }

        public FinalizeMapStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var mapObject = ctx.GetData<MapObject>(Context.MAP_OBJECT);
            mapObject.Map = ctx.Map;
            var tilemap = mapObject.GetComponentInChildren<Tilemap>(true);
            if (tilemap.Map == null)
            {
                tilemap.InitializeFromMap(ctx.Map, ctx.Rand);
            }

            TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>().Zone = gen.Zone;
            return true;
        }
    }
}
