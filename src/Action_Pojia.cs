/*
 * Builds a DamageInput with isShieldBroken set and no damage for the first target and hands it to
 * ApplyDamageCommon after the message closes, passing onFinish as its callback.
 */
using System;
using UnityEngine;

/// <summary>破甲：不造成伤害，目标的防御减半直到战斗结束。</summary>
internal class Action_Pojia : MonoBehaviour, I_Action
{
    /// <summary>破甲留在目标身上的 Buff。</summary>
    internal const string BuffId = "pojia";

    public void ActionStart(BattleCommand bc, Action onFinish)
    {
        var hit = new DamageInput { atker = bc.user, defer = bc.targets[0], bc = bc, isShieldBroken = true };
        BattleMsgPanel.GetInstance().Open(bc.user.GetBattlerName() + "使用了" + StringUtil.GetNameById(bc.originId) + "！", true,
            () => BattleManager.GetInstance().ApplyDamageCommon(hit, onFinish, false), false);
    }
}
