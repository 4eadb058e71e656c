using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class DecorateWithRugsStep : Step
    {

        public DecorateWithRugsStep() : this(0)
        {
        }

        public DecorateWithRugsStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var designer = ctx.GetData<Autotiler>(Context.AUTOTILER).Info.InteriorDesigner;
            var floorLayer = ctx.Map.FindLayer("floor");
            foreach (var cell in ctx.Map.Cells)
            {
                if (cell == ctx.Map.StartCell || cell == ctx.Map.EndCell || designer.Rugs.Count == 0)
                {
                    continue;
                }

                if (ctx.Rand.NextDouble() < designer.RugChance)
                {
                    designer.Rugs[ctx.Rand.Next(designer.Rugs.Count)].Draw(cell, floorLayer);
                }
            }

            return true;
        }
    }
}
