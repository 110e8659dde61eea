/*
 * Static hooks that battle code calls. IsFixed, IsWeaponDisabled and HandleHit answer false
 * whenever Active is false, so an ordinary battle keeps its normal behaviour.
 */
using System;
using UnityEngine.Events;

namespace HunterNet.WorldBoss
{
    /// <summary>世界 Boss 战。没开打时不接管任何东西。</summary>
    internal static class WorldBossBattle
    {
        /// <summary>世界 Boss 战进行中</summary>
        internal static bool Active;
        /// <summary>Boss 的显示名</summary>
        internal static string DisplayName;

        /// <summary>是否世界 Boss 本体（固定单位）</summary>
        internal static bool IsFixed(Battler battler)
        {
            // Inactive: the battler is not treated as the fixed boss unit.
            if (!Active) return false;
            throw new NotImplementedException();
        }

        /// <summary>本次行动的武器槽已失效</summary>
        internal static bool IsWeaponDisabled(BattleCommand command)
        {
            // Inactive: no weapon slot counts as disabled.
            if (!Active) return false;
            throw new NotImplementedException();
        }

        /// <summary>回合结束的结算；完成后调用 openNextRound</summary>
        internal static void RoundEnd(BattleManager manager, int endingRound, UnityAction openNextRound)
        {
            throw new NotImplementedException();
        }

        /// <summary>true = 接管了这次命中，之后调用 onFinish</summary>
        internal static bool HandleHit(DamageInput hit, Action onFinish)
        {
            // false leaves the hit, and its onFinish, to the caller.
            if (!Active) return false;
            throw new NotImplementedException();
        }
    }
}
