/*
 * Uses one healing item: its count drops, and it leaves the save's items at zero unless the battle
 * is friendly (nothing is taken under NoConsume). After the message, a Heal of the item data's atk
 * goes to the first target.
 */
using System;
using UnityEngine;

/// <summary>回复药：用掉一个，给一名队友回复配置里的量（HpMax 封顶）。</summary>
internal class Action_Heal : MonoBehaviour, I_Action
{
    public void ActionStart(BattleCommand bc, Action onFinish)
    {
        DataUtil.TryGetItemData(bc.originId, out ItemData data);
        if (!BattleRules.NoConsume && --bc.itemInstance.num <= 0 && !BattleRules.Friendly) // 友好对战：用完的留在背包里等回滚
            SaveManager.GetSavePlayer().items.Remove(bc.itemInstance);
        var heal = new DamageInput { atker = bc.user, defer = bc.targets[0], bc = bc, type = DamageType.Heal, healTargetPending = data.atk };
        BattleMsgPanel.GetInstance().Open(bc.user.GetBattlerName() + "使用了" + StringUtil.GetNameById(bc.originId) + "！", true,
            () => BattleManager.GetInstance().ApplyDamageCommon(heal, onFinish, false), false);
    }
}
