using System;
using System.Collections.Generic;

/// <summary>配置表缓存与查询。</summary>
internal static class DataUtil
{
    internal static Dictionary<string, ItemData> itemDataDic = new Dictionary<string, ItemData>();
    internal static Dictionary<string, SkillConfig> skillConfigDic = new Dictionary<string, SkillConfig>();
    internal static Dictionary<string, EnemyConfig> enemyConfigDic = new Dictionary<string, EnemyConfig>();
    internal static Dictionary<string, TankConfig> tankConfigDic = new Dictionary<string, TankConfig>();

    /// <summary>查不到（含空 id，即空手）时 data 为 null。</summary>
    internal static bool TryGetItemData(string id, out ItemData data)
    {
        data = null;
        return !string.IsNullOrEmpty(id) && itemDataDic.TryGetValue(id, out data) && data != null;
    }

    internal static bool TryGetSkillConfig(string id, out SkillConfig config)
    {
        config = null;
        return !string.IsNullOrEmpty(id) && skillConfigDic.TryGetValue(id, out config) && config != null;
    }

    internal static bool IsTankItem(ItemType itemType)
    {
        return itemType == ItemType.Tank;
    }

    /// <summary>只读取配置（缓存里没有时经 HotRes 加载），不改动战斗状态。</summary>
    internal static EnemyConfig GetEnemyConfigForBattle(string enemyId)
    {
        return HotRes.LoadEnemyConfig(enemyId);
    }

    internal static string GetRandomLegendAffixId()
    {
        throw new NotImplementedException();
    }

    internal static string GetRandomLegendItemId(int enemyLevel, int legendLevel)
    {
        throw new NotImplementedException();
    }
}
