using Alsatix.Networking;
using UnityEngine;
using Vizier;

namespace Alsatix.Monocles.Gen2
{
    public class PopulateShopStep : Step
    {
        public string LootTable;
        public int NumTables;

        public PopulateShopStep() : this(0)
        {
        }

        public PopulateShopStep(int priority) : base(priority)
        {
        }

        public override bool Process(Generator gen, Context ctx)
        {
            if (!gen.IsAuthority())
            {
                return true;
            }

            var map = ctx.Map;
            var layer = ctx.GetData<int>(Context.LAYER);
            var propRoot = ctx.GetData<MapObject>(Context.MAP_OBJECT).PropRoot;
            var tablePrefab = ctx.GetData<Autotiler>(Context.AUTOTILER).Info.ShopTablePrefab;
            var lootTable = Catalog<LootTable>.GetEntryByName(LootTable);
            var cell = map.Cells.Find(c => !c.Bounds.ContainsPoint(map.StartingPosition) && !c.Bounds.ContainsPoint(map.EndingPosition));
            var center = cell.GetCenter();

            for (var i = 0; i < NumTables; ++i)
            {
                var pos = new Vector3(center.X + 0.5f + (i - (NumTables - 1) / 2.0f) * 3, center.Y);
                var go = NetworkManager.Instantiate(tablePrefab, pos, Quaternion.identity, Vector3.one);
                var table = go.GetComponent<ShopTable>();
                table.CallSetLayerRecursively(layer);
                table.CallSetParent(Zone.ToTag(layer) + "_props");
                table.CallAddTag(string.Format("shop_{0}_{1}", Zone.ToTag(layer), i));

                var loot = lootTable.Roll();
                if (loot != null)
                {
                    table.ShowItem(lootTable.SpawnLootPickup(loot, propRoot, pos, 0f));
                }
            }

            return true;
        }
    }
}
