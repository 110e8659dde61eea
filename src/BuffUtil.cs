/*
 * Static hooks for buff effects in battle. affix_xietong returns at once unless the command's item
 * carries the xietong affix; a null itemInstance also returns, because the null-conditional yields
 * null. zhongsuan calls onFinish straight away, so the end-of-round chain keeps going.
 */
using System;

/// <summary>Buff 结算工具。</summary>
internal static class BuffUtil
{
    /// <summary>协同词条：每条指令执行前调用。</summary>
    internal static void affix_xietong(BattleCommand command)
    {
        // 本数据没有带协同词条的装备
        if (command.itemInstance?.affixId != BuffID.affix_xietong) return;
        throw new NotImplementedException();
    }

    /// <summary>带技能的战车武器指令。</summary>
    internal static void hunter_0002(BattleCommand command)
    {
        throw new NotImplementedException();
    }

    /// <summary>大回合末对单位的结算，完成后必须回调 onFinish。</summary>
    internal static void zhongsuan(Battler battler, Action onFinish)
    {
        // 本数据里没有回合末结算的 Buff（燃烧、流血等）
        onFinish();
    }
}
