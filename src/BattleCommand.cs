/*
 * One battle action: who acts, on whom, and with which item or skill. NewForItem and NewForFangyu
 * build commands. IsUsable checks the resource the command spends against the user's current
 * state. PickFirstUsableCommand returns the first listed command that passes, and AutoConfirm
 * relies on it to choose AI moves.
 */
using System;
using System.Collections.Generic;

/// <summary>一条战斗指令。</summary>
public class BattleCommand
{
    internal Battler user;
    internal List<Battler> targets;
    internal BattleCommanType originType;
    /// <summary>HumanItem 指令时就是道具 id（事件账记为 actionId）。</summary>
    internal string originId;
    internal AttackRange originRange;
    internal int originTimes;
    internal int holeIndex;
    internal SkillInstance skillInstance;
    internal ItemInstance itemInstance;
    /// <summary>出招前扣次数的技能。</summary>
    internal SkillInstance originSkillForUseTime;
    internal HunterNet.WorldBoss.WorldBossPoyingScope wbPoyingScope;
    /// <summary>发呆指令显示的文字。</summary>
    internal string bcText;
    internal bool arenaReplay;

    /// <summary>用一件道具（武器、炮弹、药剂）的指令：次数、范围取自配置。</summary>
    internal static BattleCommand NewForItem(Battler user, BattleCommanType type, ItemInstance item, ItemData data, int holeIndex)
    {
        // A configured times of 0 or less becomes 1, so an item acts at least once; e.g. times 3
        // stays 3.
        return new BattleCommand { user = user, originType = type, originId = item.id, itemInstance = item, holeIndex = holeIndex,
            originRange = data.range, originTimes = data.times > 0 ? data.times : 1 };
    }

    /// <summary>眼下能用：乘车时只能用战车的武器，战车武器没坏且有弹药，炮弹、道具还有，技能还有次数。</summary>
    internal bool IsUsable()
    {
        switch (originType)
        {
            case BattleCommanType.HumanWeapon:
                // Hand weapons are usable only on foot, that is, while tankStat is null.
                return user.tankStat == null;
            case BattleCommanType.TankWeapon:
                return itemInstance.tankSituation != TankEquipSituation.Broken && itemInstance.ammoNum != 0;
            case BattleCommanType.TankAmmo:
                // Shells are fired from hole 0; with no vehicle or no holes, cannon is null and
                // the shell is unusable.
                var cannon = user.tankStat?.holes != null && user.tankStat.holes.Length > 0 ? user.tankStat.holes[0] : null;
                return itemInstance.num > 0 && cannon != null && cannon.tankSituation != TankEquipSituation.Broken;
            case BattleCommanType.HumanItem:
                return itemInstance.num > 0;
            case BattleCommanType.HumanSkill:
                return skillInstance.useTimesLeft > 0;
            default:
                // Fangyu, Yanhu, Idel and Escape spend nothing, so they are always usable.
                return true;
        }
    }

    /// <summary>第一条可用的指令；都不可用时为 null。</summary>
    internal static BattleCommand PickFirstUsableCommand(List<BattleCommand> commands)
    {
        // A null list gives null, and null entries are skipped.
        return commands?.Find(c => c != null && c.IsUsable());
    }

    internal static BattleCommand NewForFangyu(Battler actor)
    {
        // Self range, so no targets are set, and ResolveTargets accepts the command unchanged.
        return new BattleCommand { user = actor, originType = BattleCommanType.Fangyu, originRange = AttackRange.Self };
    }
}
