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

    /// <summary>第一条可用的指令；都不可用时为 null。</summary>
    internal static BattleCommand PickFirstUsableCommand(List<BattleCommand> commands)
    {
        throw new NotImplementedException();
    }

    internal static BattleCommand NewForFangyu(Battler actor)
    {
        throw new NotImplementedException();
    }
}
