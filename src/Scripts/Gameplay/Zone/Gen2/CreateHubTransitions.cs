/*
 * On the authority only, has the hub builder stored by the hub map step create the hub's
 * transitions under the map object's prop root, using the persistent game info.
 */
using Mapgen.Common;

namespace Alsatix.Monocles.Gen2
{
    public class CreateHubTransitions : Step
    {
        public CreateHubTransitions() : this(0)
        {
        }

        public CreateHubTransitions(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (!gen.IsAuthority())
            {
                return true;
            }

            // This depends on the hub map step having run first; otherwise the lookup returns
            // null.
            var builder = ctx.GetData<HubBuilder>("builder");
            var info = PersistentGameInfo.Instance;
            var mapObject = ctx.GetData<MapObject>("map_object");
            builder.MakeTransitions(info, mapObject.PropRoot);

            return true;
        }
    }
}
