using System;

internal static class HunterArenaControls
{
    /// <summary>这条指令要用掉的物品数</summary>
    internal static int RequestedItemCount(BattleCommand command)
    {
        throw new NotImplementedException();
    }
}
