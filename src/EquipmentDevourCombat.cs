using System;

/// <summary>装备吞噬连携。</summary>
internal static class EquipmentDevourCombat
{
    /// <summary>本击成立连携时为 true。</summary>
    internal static bool TryCombo(DamageInput hit)
    {
        // 本数据里没有吞噬装备
        return false;
    }
}
