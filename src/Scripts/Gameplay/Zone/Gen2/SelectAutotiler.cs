namespace Alsatix.Monocles.Gen2
{
    public class SelectAutotiler : Step
    {

        public SelectAutotiler() : this(0)
        {
        }

        public SelectAutotiler(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var info = ctx.GetData<ZoneInfo>(Context.INFO);
            ctx.Data[Context.AUTOTILER] = info.Autotilers[ctx.Rand.Next(info.Autotilers.Count)];
            return true;
        }
    }
}
