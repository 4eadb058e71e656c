using UnityEngine;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class CreateTilemapStep : Step
    {
        public string Tileset;

        public CreateTilemapStep() : this(0)
        {
        }

        public CreateTilemapStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            ctx.Data[Context.TILEMAP] = Tileset;
            var parent = ctx.GetData<MapObject>(Context.MAP_OBJECT).gameObject;
            var tileset = Catalog<Tileset>.GetEntryByName(Tileset);
            var builder = ctx.GetData<HubBuilder>("builder");
            if (builder != null)
            {
                builder.CreateTilemap(parent, tileset);
                return true;
            }

            var go = new GameObject("map");
            go.transform.parent = parent.transform;
            go.layer = parent.layer;
            go.AddComponent<Tilemap>().Tileset = tileset;
            go.AddComponent<BetterTags.Tag>().AddTag("map");
            return tileset != null;
        }
    }
}
