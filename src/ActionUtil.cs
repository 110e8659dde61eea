using System;

/// <summary>动作共用的工具。</summary>
internal static class ActionUtil
{
    /// <summary>按弹药数修正 originTimes（广播前调用）。</summary>
    internal static void FixOriginTimesByAmmoNum(BattleCommand command)
    {
        // 战车武器剩的弹药不够打满次数时，只打剩下那几发（没弹药的这一步之后会被拒绝）
        if (command.originType == BattleCommanType.TankWeapon && command.itemInstance != null
            && command.itemInstance.ammoNum > 0 && command.itemInstance.ammoNum < command.originTimes)
            command.originTimes = command.itemInstance.ammoNum;
    }
}
