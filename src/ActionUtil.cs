using System;

/// <summary>动作共用的工具。</summary>
internal static class ActionUtil
{
    /// <summary>按弹药数修正 originTimes（广播前调用）。</summary>
    internal static void FixOriginTimesByAmmoNum(BattleCommand command)
    {
        throw new NotImplementedException();
    }
}
