using System;

/// <summary>专属装备掉落。</summary>
internal static class YierEquipmentDrops
{
    internal static bool AppliesTo(EnemyConfig config)
    {
        throw new NotImplementedException();
    }

    internal static bool IsExclusiveItem(string itemId)
    {
        throw new NotImplementedException();
    }

    internal static void AddDrop(EnemyConfig config, bool dungeon, int equipCap)
    {
        throw new NotImplementedException();
    }
}
