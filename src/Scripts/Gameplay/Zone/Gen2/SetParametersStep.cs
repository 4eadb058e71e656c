using Mapgen.Common;

namespace Alsatix.Monocles.Gen2
{
    public class SetParametersStep : Step
    {
        public MapParameters Parameters;

        public SetParametersStep() : this(0)
        {
        }

        public SetParametersStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            ctx.Data[Context.PARAMS] = Parameters;
            return true;
        }
    }
}
