/*
 * Spawns a named effect object locally at a map tile and attaches it under the map object's prop
 * root. It uses the centre of the map when no location has been set.
 */
using Mapgen.Common;
using UnityEngine;
using Alsatix.Networking;

namespace Alsatix.Monocles.Gen2
{
    public class AddEffectStep : Step
    {
        public Point Location;
        public string Name;

        public AddEffectStep(int priority) : base(priority)
        {
        }

        public AddEffectStep() : this(0)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (Location == null)
            {
                // The default is the middle of the current map, e.g. a 50×40 map gives (25,20).
                // The point is stored in the field, so later runs of this step reuse it.
                Location = new Point(ctx.Map.Width / 2, ctx.Map.Height / 2);
            }

            // Adding 0.5 to each coordinate puts the effect in the middle of the tile rather than
            // at its corner, e.g. tile (3,4) spawns at (3.5,4.5).
            var ef = NetworkManager.SpawnLocalObject(Name, new Vector3(Location.X + 0.5f, Location.Y + 0.5f), Quaternion.identity);
            ef.SetLayer(ctx.GetData<int>("layer"), true);
            var mapObject = ctx.GetData<MapObject>("map_object");
            // Passing true keeps the effect's world position when it is reparented.
            ef.transform.SetParent(mapObject.PropRoot.transform, true);

            return true;
        }
    }
}
