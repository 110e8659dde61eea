/*
 * Plays the hit flash from the defender's current HP, then shows the floating number for that hit.
 */
using System;

/// <summary>受击反应（先于本击入账）。</summary>
internal static class BattleHitReaction
{
    internal static void Commit(DamageInput hit)
    {
        BattleManager.GetInstance().TakeDamageAnim(hit.defer.GetHp(), hit.defer); // 受击闪红
        BattleFloatEvent.Present(hit); // 飘字随受击表现先发，入账时的 Commit 不再重复
    }
}
