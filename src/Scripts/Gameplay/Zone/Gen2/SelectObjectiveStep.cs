using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Monocles.Gen2
{
    public class SelectObjectiveStep : Step
    {

        public SelectObjectiveStep() : this(0)
        {
        }

        public SelectObjectiveStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var info = ctx.GetData<ZoneInfo>(Context.INFO);
            var bag = ctx.GetData<List<GameObject>>(Context.OBJECTIVE_BAG);
            if (bag == null || bag.Count == 0)
            {
                bag = info.GetObjectiveBag(ctx.Rand);
                ctx.Data[Context.OBJECTIVE_BAG] = bag;
            }

            ctx.Data[Context.OBJECTIVE] = bag[0];
            bag.RemoveAt(0);
            return true;
        }
    }
}
