/*
 * Puts an item in the save's bag. Equipment (config level above 0) takes its own slot. Anything
 * else joins the first entry with the same id, or is added as is.
 */
using System;

internal static class ItemUtil
{
    /// <summary>放入背包 save.items；只能改 save.items 与物品的 num（掉落回执回滚只恢复这些）。
    /// 不是装备的道具叠进背包里同 id 的那一堆，装备一件一格。</summary>
    internal static void AddItemInstanceToPlayer(ItemInstance item)
    {
        var items = SaveManager.GetSavePlayer().items;
        bool equip = DataUtil.TryGetItemData(item.id, out ItemData data) && data.level > 0;
        var stack = equip ? null : items.Find(i => i.id == item.id);
        if (stack != null) stack.num += item.num;
        else items.Add(item);
    }
}
