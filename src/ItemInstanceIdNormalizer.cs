/*
 * Walks every item slot of a save in a fixed order and rewrites instanceId where needed. After
 * Apply, no two distinct items reached share an id.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 存档里每件物品（背包、仓库、角色装备、战车各槽）都有唯一的 instanceId：
/// 空的或与前面重复的换一个新的，其余保留。同一对象出现在多处只算一件。
/// </summary>
internal static class ItemInstanceIdNormalizer
{
    internal static void Apply(SavePlayer sp)
    {
        // ItemInstance has no equality override, so seen tracks object references. The same object
        // reached twice keeps its id.
        var seen = new HashSet<ItemInstance>();
        var used = new HashSet<string>();
        foreach (var item in Items(sp))
        {
            if (item == null || !seen.Add(item)) continue;
            // The first holder of an id keeps it. A later item with the same id gets a fresh
            // 32-hex-digit GUID, retried until it is unused.
            while (string.IsNullOrEmpty(item.instanceId) || !used.Add(item.instanceId))
            {
                item.instanceId = Guid.NewGuid().ToString("N");
            }
        }
    }

    private static IEnumerable<ItemInstance> Items(SavePlayer sp)
    {
        // Null lists, actors and tanks are skipped rather than treated as errors.
        foreach (var item in sp.items ?? new List<ItemInstance>()) yield return item;
        foreach (var item in sp.warehouseList ?? new List<ItemInstance>()) yield return item;
        foreach (var actor in sp.actors ?? new List<ActorStat>())
            foreach (var item in actor?.equiped ?? new ItemInstance[0]) yield return item;
        foreach (var tank in sp.tanks ?? new List<TankStat>())
        {
            if (tank == null) continue;
            foreach (var item in tank.holes ?? new ItemInstance[0]) yield return item;
            foreach (var item in tank.computer ?? new ItemInstance[0]) yield return item;
            foreach (var item in tank.engine ?? new ItemInstance[0]) yield return item;
            foreach (var item in tank.items ?? new List<ItemInstance>()) yield return item;
            foreach (var item in tank.ammos ?? new List<ItemInstance>()) yield return item;
        }
    }
}
