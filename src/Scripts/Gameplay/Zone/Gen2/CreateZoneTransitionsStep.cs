using Alsatix.Networking;
using BetterTags;
using Mapgen.Common;
using UnityEngine;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class CreateZoneTransitionsStep : Step
    {
        public bool IsFinal;

        public CreateZoneTransitionsStep() : this(0)
        {
        }

        public CreateZoneTransitionsStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (!gen.IsAuthority())
            {
                return true;
            }

            var info = ctx.GetData<Autotiler>(Context.AUTOTILER).Info;
            var map = ctx.Map;
            var floors = gen.Zone.Floors;
            if (floors.Count == 1)
            {
                Spawn(info.EntrancePrefab, map, map.StartingPosition);
            }
            else
            {
                var previous = floors[floors.Count - 2];
                var down = Spawn(info.ZoneTransitionPrefab, previous, previous.EndingPosition).GetComponent<ZoneTransition>();
                down.CallSetInfo((ZoneLayer) map.Layer, ToVector(map.StartingPosition), true);
                if (TagSystem.GameObjectForTag("objective_" + Zone.ToTag(previous.Layer)) != null)
                {
                    down.CallSetLockState(true);
                }

                var up = Spawn(info.ZoneTransitionPrefab, map, map.StartingPosition).GetComponent<ZoneTransition>();
                up.CallSetInfo((ZoneLayer) previous.Layer, ToVector(previous.EndingPosition), false);
            }

            if (IsFinal)
            {
                Spawn(info.VictoryTransitionPrefab, map, map.EndingPosition);
            }

            return true;
        }

        private static Vector3 ToVector(Point p)
        {
            return new Vector3(p.X, p.Y);
        }

        private static GameObject Spawn(GameObject prefab, Map map, Point p)
        {
            var go = NetworkManager.Instantiate(prefab, ToVector(p), Quaternion.identity, Vector3.one);
            var mb = go.GetComponent<MonocleBehavior>();
            mb.CallSetLayerRecursively(map.Layer);
            mb.CallSetParent(Zone.ToTag(map.Layer) + "_props");
            return go;
        }
    }
}
