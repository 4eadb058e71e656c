using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles.Gen2
{
    public class RemoveVestigialObjectsStep : Step
    {

        public RemoveVestigialObjectsStep() : this(0)
        {
        }

        public RemoveVestigialObjectsStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (!gen.IsAuthority())
            {
                return true;
            }

            var mapObject = ctx.GetData<MapObject>(Context.MAP_OBJECT);
            foreach (var root in new[] { mapObject.PropRoot, mapObject.EnemyRoot })
            {
                for (var i = root.transform.childCount - 1; i >= 0; --i)
                {
                    var child = root.transform.GetChild(i).gameObject;
                    var pos = child.transform.position;
                    if (!ctx.Map.IsTraversable(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y)))
                    {
                        NetworkManager.Destroy(child);
                    }
                }
            }

            return true;
        }
    }
}
