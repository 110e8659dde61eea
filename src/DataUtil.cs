/*
 * Static lookup tables for game config. Item and skill tables are filled from Resources list
 * prefabs, keyed by child name, when the class first initialises. Enemy configs come through
 * HotRes. The Try methods return false for empty ids, unknown ids or null entries. Two random
 * pickers choose a legend affix from a fixed set, or a legend item whose level is capped by enemy
 * level plus legend level.
 */
using System;
using System.Collections.Generic;

/// <summary>配置表缓存与查询。</summary>
internal static class DataUtil
{
    // 道具、技能表：首次用到 DataUtil 时从 Resources 的列表预制读入（子物体名 = id）
    internal static Dictionary<string, ItemData> itemDataDic = LoadList<ItemData>("Prefab/ItemDataList");
    internal static Dictionary<string, SkillConfig> skillConfigDic = LoadList<SkillConfig>("Prefab/SkillConfigList");
    /// <summary>
    /// These two dictionaries start empty; nothing in this class adds to them.
    /// </summary>
    internal static Dictionary<string, EnemyConfig> enemyConfigDic = new Dictionary<string, EnemyConfig>();
    internal static Dictionary<string, TankConfig> tankConfigDic = new Dictionary<string, TankConfig>();

    /// <summary>查不到（含空 id，即空手）时 data 为 null。</summary>
    internal static bool TryGetItemData(string id, out ItemData data)
    {
        data = null;
        // Short-circuits: a null or empty id returns false without a lookup, and a key stored with
        // a null value also returns false.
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

    /// <summary>
    /// A missing prefab gives an empty dictionary, children without a T component are skipped, and
    /// when two children share a name the later one overwrites the earlier.
    /// </summary>
    static Dictionary<string, T> LoadList<T>(string path) where T : UnityEngine.Component
    {
        var dic = new Dictionary<string, T>();
        var list = UnityEngine.Resources.Load<UnityEngine.GameObject>(path);
        if (list == null) return dic;
        for (int i = 0; i < list.transform.childCount; i++)
        {
            var child = list.transform.GetChild(i);
            var c = child.GetComponent<T>();
            if (c != null) dic[child.name] = c;
        }
        return dic;
    }

    static readonly string[] legendAffixIds =
    {
        BuffID.legend_xuexing, BuffID.legend_tiegu, BuffID.legend_pohuai, BuffID.legend_gaosu,
        BuffID.legend_bumie, BuffID.legend_jichou, BuffID.legend_lianyu,
    };

    /// <summary>随机一条传说词条。</summary>
    internal static string GetRandomLegendAffixId()
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to 6 across
        // the seven ids.
        return legendAffixIds[UnityEngine.Random.Range(0, legendAffixIds.Length)];
    }

    /// <summary>按等级随机一件传说装备：装备等级不超过 敌人等级 + 传说等级；没有可选时为 null。</summary>
    internal static string GetRandomLegendItemId(int enemyLevel, int legendLevel)
    {
        var ids = new List<string>();
        foreach (var kv in itemDataDic)
            if (kv.Value.level > 0 && kv.Value.level <= enemyLevel + legendLevel) ids.Add(kv.Key);
        return ids.Count == 0 ? null : ids[UnityEngine.Random.Range(0, ids.Count)];
    }
}
