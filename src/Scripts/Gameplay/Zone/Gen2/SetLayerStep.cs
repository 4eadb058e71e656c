using BetterTags;

namespace Alsatix.Monocles.Gen2
{
    public class SetLayerStep : Step
    {
        public ZoneLayer Layer;

        public SetLayerStep() : this(0)
        {
        }

        public SetLayerStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            ctx.Data[Context.LAYER] = Layer;
            var zone = TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>();
            ctx.Data[Context.MAP_OBJECT] = zone.GetMapObjectForLayer((int) Layer);
            return true;
        }
    }
}
