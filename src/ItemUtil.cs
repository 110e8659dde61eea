using System;

internal static class ItemUtil
{
    /// <summary>放入背包 save.items；只能改 save.items 与物品的 num（掉落回执回滚只恢复这些）。</summary>
    internal static void AddItemInstanceToPlayer(ItemInstance item)
    {
        throw new NotImplementedException();
    }
}
