/*
 * Adds a collision layer derived from the floor layer unless the map already has one. Each floor
 * wall becomes a wall with decoration hint 255, and every other tile is empty with the tileset's
 * empty tile hint.
 */
using Mapgen.Common;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class CreateCollisionLayerIfNecessaryStep : Step
    {
        public CreateCollisionLayerIfNecessaryStep(int priority) : base(priority)
        {
        }

        public CreateCollisionLayerIfNecessaryStep() : this(0)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            // An existing collision layer is kept untouched and the step still succeeds.
            if (ctx.Map.FindLayer("collision") != null)
            {
                return true;
            }

            var tilemapStr = ctx.GetData<string>("tilemap");
            // The tileset is looked up by the name stored under the tilemap key. It is read only
            // for its empty tile.
            var tileset = Catalog<Tileset>.GetEntryByName(tilemapStr);

            var floorLayer = ctx.Map.FindLayer("floor");
            var collisionLayer = new MapLayer(floorLayer.Width, floorLayer.Height);
            // This offset is distinct from the roof layer's (-0.000002) and the shadow layer's
            // (-0.000001).
            collisionLayer.Offset = -0.000003f;
            collisionLayer.Name = "collision";
            collisionLayer.DecorationHints = new DecorationHints(collisionLayer.Width, collisionLayer.Height);

            for (var x = 0; x < collisionLayer.Width; ++x)
            {
                for (var y = 0; y < collisionLayer.Height; ++y)
                {
                    var isWall = floorLayer.GetTile(x, y) == TileType.Wall;
                    collisionLayer.SetTile(x, y, isWall ? TileType.Wall : TileType.Empty);
                    collisionLayer.DecorationHints.SetHint(x, y, isWall ? 255 : tileset.EmptyTile);
                }
            }

            ctx.Map.AddLayer(collisionLayer);
            return true;
        }
    }
}
