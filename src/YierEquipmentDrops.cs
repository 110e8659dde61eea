/*
 * Maps an enemy id to its exclusive drop and adds that item to the battle's collected items.
 */
using System.Collections.Generic;

/// <summary>专属装备掉落：专属敌人落专属装备，这些装备不走普通掉落表。本数据里没有专属敌人和专属装备。</summary>
internal static class YierEquipmentDrops
{
    static readonly Dictionary<string, string> dropByEnemy = new Dictionary<string, string>();

    internal static bool AppliesTo(EnemyConfig config)
    {
        return config != null && dropByEnemy.ContainsKey(config.id);
    }

    internal static bool IsExclusiveItem(string itemId)
    {
        return dropByEnemy.ContainsValue(itemId);
    }

    internal static void AddDrop(EnemyConfig config, bool dungeon, int equipCap)
    {
        if (!AppliesTo(config)) return;
        string itemId = dropByEnemy[config.id];
        // A repeat drop of the same item only raises its count; the first drop records the dungeon
        // flag, enemy level and equip cap.
        if (BattleParam.getItems.ContainsKey(itemId)) BattleParam.getItems[itemId].num++;
        else BattleParam.getItems.Add(itemId, new BattleParamGetItem(1, dungeon, config.level, equipCap));
    }
}
