/*
 * Mutable record of one hit: attacker, target, command, type, amount and result flags. After
 * damage lands, AfterApplyDamage gives the target the Action_Pojia buff, with arguments 1 and 1,
 * but only when isShieldBroken is set.
 */
using System;

/// <summary>一次命中的输入（ConditionalWeakTable 的键，必须是引用类型）。</summary>
public class DamageInput
{
    internal Battler atker;
    internal Battler defer;
    internal BattleCommand bc;
    internal DamageType type;
    internal int damage;
    internal bool isMiss;
    internal bool isBaoji;
    internal bool isSuperCritical;
    internal bool isShieldBroken;
    internal bool forcePartBreak;
    /// <summary>吸血量；&gt; 0 时走治疗路径。</summary>
    internal int healTargetPending;

    /// <summary>0 伤破防后的收尾：目标的防御减半（破甲）。</summary>
    internal void AfterApplyDamage()
    {
        if (isShieldBroken) defer.AddBuffWithIntensity(Action_Pojia.BuffId, 1, 1);
    }
}
