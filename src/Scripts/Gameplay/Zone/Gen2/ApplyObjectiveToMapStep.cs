/*
 * Lets the objective prefab from the context shape the current map. It makes a throwaway instance,
 * calls its ApplyToMap with the map, the shared random source and the zone info, and then destroys
 * the instance.
 */
using Mapgen.Common;
using UnityEngine;
using Random = System.Random;


namespace Alsatix.Monocles.Gen2
{
    public class ApplyObjectiveToMapStep : Step
    {
        public ApplyObjectiveToMapStep() : this(0)
        {
        }

        public ApplyObjectiveToMapStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            var objectivePrefab = ctx.GetData<GameObject>("objective");

            var go = Object.Instantiate(objectivePrefab);
            var o = go.GetComponent<Objective>();

            var info = ctx.GetData<ZoneInfo>("info");
            var data = o.ApplyToMap(ctx.Map, ctx.Rand, info, null);
            // The result is stored under the objective data key, where the objective creation step
            // reads it. A null result makes this step report failure.
            ctx.Data["objective_data"] = data;
            Object.Destroy(go);

            return data != null;
        }
    }
}
