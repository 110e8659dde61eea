/*
 * Static tuning values for the battle code: damage float text, in-battle legend mutation and drop
 * rates, plus a check for ammo that carries the poying affix.
 */
using System;

/// <summary>战斗调参（飘字、局内突变、掉落）。</summary>
internal static class BattleTuning
{
    // 飘字
    internal static bool ShowDamageFloat = true;
    internal static float FloatSize = 0.07f;
    internal static float FloatRise = 0.5f;
    internal static float FloatDur = 1f;
    internal static float FloatCritScale = 1.5f;

    // 传说级敌人局内突变：HP 比例低于阈值时按概率 +2 / +1 级
    internal static bool EnemyBattleMutate = true;
    internal static float MutateHpThresholdRatio = 0.5f;
    internal static float MutateDoubleChance = 0.1f;
    internal static float MutateSingleChance = 0.3f;

    // 掉落：DungeonLootStarMax > 0 开启地下城单掉落（0 = 未设，星级上限按默认 3）
    internal static int DungeonLootStarMax = 0;
    /// <summary>传说掉落的概率（0.25 = 25%）。</summary>
    internal static float LegendDropRateScale = 0.25f;
    /// <summary>有值时传说掉落只落这一号装备。</summary>
    internal static string LegendDropItemId = null;
    internal static float EnemyDropRateScale = 1f;

    /// <summary>破影弹：带破影词条的炮弹。</summary>
    internal static bool IsPoyingAmmoId(string id)
    {
        // An id with no item data is never poying ammo.
        return DataUtil.TryGetItemData(id, out ItemData data) && data.weaponAffixId == BuffID.affix_poying;
    }
}
