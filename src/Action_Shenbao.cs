using System;

/// <summary>神暴（道具 shenbao）的使用条件。</summary>
internal static class Action_Shenbao
{
    internal static bool CanUse(BattleCommand command)
    {
        throw new NotImplementedException();
    }
}
