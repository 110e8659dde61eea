/*
 * Grants items offline into a fresh save. Each gun put into the bag takes its own slot with a
 * count of 1 instead of stacking. Warehouse grants are recorded in the item book, with their affix
 * ids logged as well, and the cannon's ammo is capped. No event entries are written.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Grants offline (the online ones: SettlementTests); no settlement markers are written.
public class ItemGrantTests
{
    [Fact]
    public void EquipmentTakesASlotEachAndTheWarehouseFillsTheBook()
    {
        EngineLoop.Reset();
        // A fresh save, so the bag, warehouse and book all start empty.
        SaveManager.New(0);
        var save = SaveManager.GetSavePlayer();
        ItemGrant.GrantToBagOrWarehouse(new ItemInstance { id = "shouqiang", num = 1 });
        ItemGrant.GrantToBagOrWarehouse(new ItemInstance { id = "shouqiang", num = 1 });
        ItemGrant.GrantToWarehouse(new ItemInstance { id = "huifuyao", num = 1, affixId = "a1" });
        ItemGrant.GrantToWarehouse(new ItemInstance { id = "dapao", num = 1, ammoNum = 99 });   // 超上限压到上限

        Assert.Equal(new[] { 1, 1 }, save.items.Select(i => i.num));
        // The potion keeps 0 ammo, while the cannon's 99 is cut to its cap of 8.
        Assert.Equal(new[] { ("huifuyao", 0), ("dapao", 8) }, save.warehouseList.Select(i => (i.id, i.ammoNum)));
        // Only the two warehouse grants enter the item book; the guns granted to the bag do not.
        Assert.Equal(new[] { "huifuyao", "dapao" }, save.tujianItems);
        Assert.Equal(new[] { "a1" }, save.tujianAffixs);
        Assert.Empty(save.eventDic);
    }
}
