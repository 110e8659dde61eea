/*
 * Arena-only parts of BattleManager. ConfirmArenaProbeRound ends the command phase when a probe
 * drives the round. ReplayArenaAct rebuilds a command from a logged Act event and runs its action
 * in replay-only mode. EndArena stops further commands and has the message panel call ReturnToMap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 竞技场：引擎探针确认回合、复播记下的动作、收场
public partial class BattleManager
{
    /// <summary>引擎探针开着时出招窗不开菜单，由探针确认本回合（对手的指令照常由 QueueArenaCommands 排）。</summary>
    internal void ConfirmArenaProbeRound()
    {
        // Skipped once settlement has begun, so a late probe cannot start another round.
        if (!_settleStarted) OnPlayerOkAllCommand();
    }

    /// <summary>
    /// 复播一条记下的动作（BattleEventLog 的 Act）：照样演出，但不结算伤害（命中时只有 ReplayImpact），
    /// 演完 EndArenaReplayAction 再回调 onDone。用的是替身物品，真实的库存、弹药、技能次数都不动。
    /// </summary>
    internal void ReplayArenaAct(BattleEvent act, Action onDone)
    {
        // Units are matched by BattleUnitId.KeyOf against the logged unit keys; if the user is
        // gone, the replay step ends at once.
        Battler user = battlers.Find(b => BattleUnitId.KeyOf(b) == act.fromUnit);
        Battler target = battlers.Find(b => BattleUnitId.KeyOf(b) == act.toUnit);
        if (user == null)
        {
            onDone?.Invoke();
            return;
        }
        // actionKind holds the logged (int)originType, so this cast restores the command type.
        var type = (BattleCommanType)act.actionKind;
        BattleCommand command;
        GameObject actionObj = null;
        if (DataUtil.TryGetItemData(act.actionId, out ItemData data))
        {
            command = BattleCommand.NewForItem(user, type, new ItemInstance { id = act.actionId, num = 1, ammoNum = 1 }, data, 0);
            actionObj = data.gameObject;
        }
        else
        {
            // Ids that are not items are tried as skills; failing that, a HumanWeapon falls back
            // to the empty-handed action, and anything else leaves actionObj null.
            command = new BattleCommand { user = user, originType = type, originId = act.actionId, originTimes = 1 };
            if (DataUtil.TryGetSkillConfig(act.actionId, out SkillConfig skill)) actionObj = skill.gameObject;
            else if (type == BattleCommanType.HumanWeapon && playerEmptyAction != null) actionObj = playerEmptyAction.gameObject;
        }
        // A missing target gives an empty list rather than null.
        command.targets = target != null ? new List<Battler> { target } : new List<Battler>();
        command.arenaReplay = true;
        // Both replay flags are set before the action runs, and ExecActionOrFinish skips logging
        // when IsCurrentArenaReplay holds for this command.
        _replayOnly = true;
        _executingCommand = command;
        ExecActionOrFinish(actionObj, command, () =>
        {
            EndArenaReplayAction();
            onDone?.Invoke();
        }, "竞技场复播");
    }

    /// <summary>竞技场收场：不再出招，报完结果退出战斗场景。</summary>
    internal void EndArena(string message)
    {
        // With the settled flag set, TrySettleBattle and ConfirmArenaProbeRound stop acting, and
        // clearing the queue drops any commands that remain.
        _settleStarted = true;
        commandingBattlers.Clear();
        BattleMsgPanel.GetInstance().Open(message, true, ReturnToMap, false);
    }
}
