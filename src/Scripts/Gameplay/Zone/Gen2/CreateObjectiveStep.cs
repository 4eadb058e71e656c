/*
 * On the authority, spawns the objective prefab from the context: as a networked object in
 * networked games, and as a plain instance otherwise. It moves the objective onto the zone's
 * layer, parents and tags it, has it spawn its required objects using the data from the
 * apply-objective step, and then marks it ready.
 */
using Mapgen.Common;
using UnityEngine;
using Random = System.Random;
using Vizier;
using Alsatix.Networking;

namespace Alsatix.Monocles.Gen2
{
    public class CreateObjectiveStep : Step
    {
        public CreateObjectiveStep() : this(0)
        {
        }

        public CreateObjectiveStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (!gen.IsAuthority())
            {
                return true;
            }

            var prefabObj = ctx.GetData<GameObject>("objective");
            GameObject go = null;

            if (NetworkManager.IsNetworkedGame)
            {
                go = NetworkManager.Instantiate(prefabObj, Vector3.zero, Quaternion.identity, Vector3.one);
            }
            else
            {
                go = Object.Instantiate(prefabObj);
            }

            var o = go.GetComponent<Objective>();
            var layer = (int) ctx.GetData<ZoneLayer>("layer");
            o.CallSetLayerRecursively(layer);
            o.CallSetParent(Zone.ToTag(layer));
            // ZoneTransition finds the objective that unlocks it through a tag built in the same
            // way from its own layer.
            o.CallAddTag("objective_" + Zone.ToTag(layer));
            var info = ctx.GetData<ZoneInfo>("info");
            var autotiler = ctx.GetData<Autotiler>("autotiler");
            var objectiveData = ctx.GetData<ObjectiveCreationData>("objective_data");
            // The authority random source is used here, because only the authority runs this step.
            o.SpawnRequiredObjects(ctx.Map, ctx.AuthRand, info, autotiler, objectiveData);
            o.SetAsReady();

            return o != null;
        }
    }
}
