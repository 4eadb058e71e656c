namespace Alsatix.Monocles.Gen2
{
    public abstract class Step
    {
        public int Priority;

        protected Step() : this(0)
        {
        }

        protected Step(int priority)
        {
            Priority = priority;
        }

        public abstract bool Process(Generator gen, Context ctx);
    }
}
