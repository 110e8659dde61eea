using System;

/// <summary>受击反应（先于本击入账）。</summary>
internal static class BattleHitReaction
{
    internal static void Commit(DamageInput hit)
    {
        throw new NotImplementedException();
    }
}
