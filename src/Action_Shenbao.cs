/// <summary>神暴（道具 shenbao）的使用条件。</summary>
internal static class Action_Shenbao
{
    /// <summary>竞技场里每人对自己最多用 5 次</summary>
    const int MaxSelfUses = 5;

    /// <summary>
    /// 手上得还有神暴。竞技场里对自己用时看本场的神暴记录：用满 5 次，或记录对不上（次数不明）时不能用。
    /// </summary>
    internal static bool CanUse(BattleCommand command)
    {
        if (command.itemInstance.num <= 0) return false;
        // Self use means exactly one target that is the user itself; a null list or one with more
        // targets does not count as self use.
        bool selfUse = command.targets != null && command.targets.Count == 1 && command.targets[0] == command.user;
        if (!BattleRules.LocalArena || !selfUse) return true;
        int? used = HunterArenaPreview.ShenbaoUses(command.user);
        // A null count blocks use; counts 0 to 4 allow it, and 5 or more do not.
        return used.HasValue && used.Value < MaxSelfUses;
    }
}
