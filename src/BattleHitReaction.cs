using System;

/// <summary>受击反应（先于本击入账）。</summary>
internal static class BattleHitReaction
{
    internal static void Commit(DamageInput hit)
    {
        BattleManager.GetInstance().TakeDamageAnim(hit.defer.GetHp(), hit.defer); // 受击闪红
    }
}
