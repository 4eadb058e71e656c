namespace Alsatix.Monocles.Gen2
{
    public class SelectBossObjectiveStep : Step
    {

        public SelectBossObjectiveStep() : this(0)
        {
        }

        public SelectBossObjectiveStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            ctx.Data[Context.OBJECTIVE] = ctx.GetData<ZoneInfo>(Context.INFO).BossObjective;
            return true;
        }
    }
}
