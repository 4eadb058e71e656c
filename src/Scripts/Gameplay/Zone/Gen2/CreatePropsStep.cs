/*
 * On the authority only, places props across the current map under the map object's prop root. The
 * work is handed to the props of the autotiler's interior designer, using the authority random
 * source.
 */
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles.Gen2
{
    public class CreatePropsStep : Step
    {
        public CreatePropsStep() : this(0)
        {
        }

        public CreatePropsStep(int priority)
        {
            Priority = priority;
        }

        public override bool Process(Generator gen, Context ctx)
        {
            // Other peers return success without placing anything.
            if (!gen.IsAuthority())
            {
                return true;
            }

            var mapObject = ctx.GetData<MapObject>("map_object");
            var parent = mapObject.PropRoot;
            var autotiler = ctx.GetData<Vizier.Autotiler>("autotiler");
            autotiler.Info.InteriorDesigner.Props.CreateProps(ctx.Map, ctx.AuthRand, parent);
            return true;
        }
    }
}
