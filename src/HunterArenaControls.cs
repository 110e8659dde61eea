/// <summary>
/// Counts the items a command uses up: one for a human item or tank ammo, otherwise zero, and
/// always zero while NoConsume is set.
/// </summary>
internal static class HunterArenaControls
{
    /// <summary>这条指令要用掉的物品数：道具、炮弹每次一个（不扣消耗时为 0），武器、技能不用物品</summary>
    internal static int RequestedItemCount(BattleCommand command)
    {
        if (BattleRules.NoConsume) return 0;
        return command.originType == BattleCommanType.HumanItem || command.originType == BattleCommanType.TankAmmo ? 1 : 0;
    }
}
