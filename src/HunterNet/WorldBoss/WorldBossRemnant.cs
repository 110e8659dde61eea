/*
 * Marks a battler as a remnant. HandleHit returns false for any hit whose defer object lacks a
 * WorldBossRemnant component, and leaves that hit untouched.
 */
using System;
using UnityEngine;

namespace HunterNet.WorldBoss
{
    /// <summary>世界残影：挂在 Battler 上，命中只记伤害不扣血。</summary>
    internal class WorldBossRemnant : MonoBehaviour
    {
        /// <summary>true = 接管了这次命中，之后调用 onFinish</summary>
        internal static bool HandleHit(DamageInput hit, Action onFinish)
        {
            if (hit.defer.GetComponent<WorldBossRemnant>() == null) return false;
            throw new NotImplementedException();
        }
    }
}
