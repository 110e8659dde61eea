/*
 * Runs one battle command at a time and drives the big-turn cycle around those commands.
 * HandleActionPlayer checks a command, broadcasts it to teammates, applies any temporary affix
 * buffs and plays the action; its completion callback removes those buffs and starts
 * OnFinishOneCommand. HandleBattlerCommand sends the next queued command or, when the queue is
 * empty, starts the round tail, which chains buff checks, death checks, legend mutation and
 * onBigTurnEnd before OnBattleStartPlayerOperation opens the next command window. The flags
 * _settleStarted, _roundTailPending and _matePlaybackWaiting stop re-entry, so a settled battle or
 * a pending tail never opens a second round. Arena battles skip the per-unit roll call and queue
 * every command in one window.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using YooAsset;
using UnityEngine.UI;
using UnityEngine.Video;
using Mirror;
using System.Linq;
using System;
using TMPro;

using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using Unity.Burst;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>读一次「大回合进度被清空」标志并清掉。</summary>
    internal static bool GetClearFlag(){ bool v=BigTurnEndClearFlag; BigTurnEndClearFlag=false; return v; }

    /// <summary>
    /// Most exit paths start OnFinishOneCommand, either directly, from a message panel close
    /// callback, or from the ExecActionOrFinish callback, because command flow waits on it; a
    /// successful escape calls OnBattleEnd instead.
    /// </summary>
    public void HandleActionPlayer(BattleCommand battleCommand)
    {
        // A null command or user still finishes the command rather than returning silently, so the
        // round keeps moving.
        if (battleCommand == null || battleCommand.user == null)
        {
            Debug.LogWarning("[Battle] HandleActionPlayer 收到空指令/空使用者 → 直接收尾这条指令（不让流转停在这里）" + (battleCommand == null ? " (bc=null)" : " (user=null, id=" + battleCommand.originId + ")"));
            StartCoroutine(OnFinishOneCommand());
            return;
        }
        // Each refusal below shows its message first and finishes the command only when the
        // panel's callback runs.
        if (HunterNet.WorldBoss.WorldBossBattle.IsWeaponDisabled(battleCommand))
        {
            BattleMsgPanel.GetInstance().Open("武器槽失效，本次行动跳过", true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
            return;
        }
        // 竞技场下没有战车时，战车类指令（战车武器/炮弹/战车技能）不能执行
        if (BattleRules.LocalArena && battleCommand.user.tankStat == null &&
            (battleCommand.originType == BattleCommanType.TankWeapon ||
             battleCommand.originType == BattleCommanType.TankAmmo ||
             (battleCommand.originType == BattleCommanType.HumanSkill && battleCommand.skillInstance?.type == SkillType.Tank)))
        {
            BattleMsgPanel.GetInstance().Open("战车无法行动，请在下回合选择步战指令。", true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
            return;
        }
        // This runs before the decrement further down, so a skill with 1 use left passes here and
        // reaches 0 after the tank weapon branch spends it.
        if (battleCommand.originType == BattleCommanType.TankWeapon && battleCommand.skillInstance != null && battleCommand.skillInstance.useTimesLeft <= 0)
        {
            BattleMsgPanel.GetInstance().Open("特技次数耗尽，无法使用", false, () => { StartCoroutine(OnFinishOneCommand()); }, false);
            return;
        }
        // 神暴不可用 → 直接跳过本次行动
        if (battleCommand.originType == BattleCommanType.HumanItem && battleCommand.itemInstance != null
            && battleCommand.itemInstance.id == "shenbao" && !Action_Shenbao.CanUse(battleCommand))
        {
            StartCoroutine(OnFinishOneCommand());
            return;
        }
        // 联机协作：广播本次动作
        if (battleCommand != null && battleCommand.user != null)
        {
            // Stays empty when no GameObject is found for the id, and is still broadcast as an
            // empty string.
            string actionObj = "";
            string actKind = battleCommand.originType.ToString();
            // The item instance id wins over originId, so item-backed commands broadcast the item
            // id.
            string actId = battleCommand.itemInstance != null ? battleCommand.itemInstance.id : battleCommand.originId;
            GameObject actGo = null;
            // 按 id 反查配置的 GameObject
            if (!string.IsNullOrEmpty(actId) && DataUtil.itemDataDic.ContainsKey(actId))
                actGo = DataUtil.itemDataDic[actId].gameObject;                    // ItemData 自身是 mono
            // The skill config is used only when the item lookup found nothing.
            if (actGo == null && battleCommand.skillInstance != null && DataUtil.skillConfigDic.ContainsKey(battleCommand.skillInstance.id))
                actGo = DataUtil.skillConfigDic[battleCommand.skillInstance.id].gameObject;
            if (actGo != null)
            {
                // 取动作脚本的类名，取不到时用对象名
                var act = actGo.GetComponent<I_Action>();
                if (act != null) actionObj = act.GetType().Name; else actionObj = actGo.name;
                if (string.IsNullOrEmpty(actionObj))
                    Debug.LogWarning("[TeamBattle] 主机广播 act：类名与对象名都取不到（actId=" + actId + " go=" + actGo.name + "）→ 参战端只能按 id 解析特效");
            }
            // Called before any broadcast, so the originTimes sent below is the value this call
            // leaves.
            ActionUtil.FixOriginTimesByAmmoNum(battleCommand);
            Debug.Log("[TeamBattle] 主机广播 act 动作对象 id=" + actId + " obj=" + actionObj + " kind=" + battleCommand.originType + " 目标数=" + (battleCommand.targets != null ? battleCommand.targets.Count : 0));

            // 广播时机三态：
            //   ① targets 已指定（挑了目标 / ALL 技能）→ 直接广播
            //   ② targets==null 但 originRange != Self（如单体技能）→ **延后**，等挑完目标再广播
            //   ③ originRange==Self（防御 / 掩护 / 自身技 等 **天生无目标**）→ **直接广播**（不延后）
            if (battleCommand.targets != null && battleCommand.targets.Count > 0)
            {
                TeamBattleClient.BroadcastAct(battleCommand.user, actKind, actId ?? "",
                    battleCommand.targets, battleCommand.originTimes, battleCommand.holeIndex, actionObj);
            }
            else if (battleCommand.originRange != AttackRange.Self)
            {
                // The command object itself is handed over so that target selection can complete
                // the deferred broadcast; no targets are sent at this point.
                TeamBattleClient.BeginDeferredPlayerAct(battleCommand.user, actKind, actId ?? "", battleCommand.originTimes,
                    battleCommand.holeIndex, actionObj, battleCommand);
            }
            else
            {
                Debug.Log("[TeamBattle] act 直接广播（**天生无目标**，不进延后队列）：who=" + TeamBattleClient.WhoOf(battleCommand.user)
                    + " kind=" + actKind + " originRange=" + battleCommand.originRange
                    + "（2026-10-05 修：防御这类原来每次白等 1.5 秒才补发）");
                // Self-range actions are sent with null targets.
                TeamBattleClient.BroadcastAct(battleCommand.user, actKind, actId ?? "", null, battleCommand.originTimes,
                    battleCommand.holeIndex, actionObj);
            }
        }
        // 玩家使用技能 → 先扣次数
        if (battleCommand.originSkillForUseTime != null)
        {
            // The count is decremented first and the new remaining value is broadcast, so
            // teammates receive an absolute count rather than a delta.
            battleCommand.originSkillForUseTime.useTimesLeft--;
            // 协作：同步扣点到队友
            TeamBattleClient.BroadcastCost(battleCommand.user, "Skill", battleCommand.originSkillForUseTime.id, battleCommand.originSkillForUseTime.useTimesLeft);
        }
        // Applied to every command that passed the guards above, before the branch by command
        // type.
        BuffUtil.affix_xietong(battleCommand);
        if (battleCommand.originType == BattleCommanType.HumanWeapon) // 人类武器
        {
            // The return value is ignored; a null itemData is treated as bare hands.
            DataUtil.TryGetItemData(battleCommand.originId, out ItemData itemData);
            if (itemData == null) // 空手
            {
                // Passes null when playerEmptyAction is missing, the same way the missing-config
                // paths below pass null.
                ExecActionOrFinish(playerEmptyAction != null ? playerEmptyAction.gameObject : null, battleCommand,
                    () => { StartCoroutine(OnFinishOneCommand()); }, "空手/缺配置 originId=" + battleCommand.originId);
                return;
            }
            string affixId = battleCommand.itemInstance.affixId;
            // The affix buffs are added just before the action and removed in its completion
            // callback, so they last only for this one action.
            if (!string.IsNullOrEmpty(affixId))
                battleCommand.user.AddBuffWithIntensity(affixId, 1, battleCommand.itemInstance.affixStar);
            string weaponAffix = itemData.weaponAffixId;
            if (!string.IsNullOrEmpty(weaponAffix))
                battleCommand.user.AddBuffWithIntensity(weaponAffix, 1, 1);
            ExecActionOrFinish(itemData.gameObject, battleCommand, () =>
            {
                // The lambda uses the captured affix ids, so it removes exactly the buffs added
                // above, and only when they were non-empty.
                if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                if (!string.IsNullOrEmpty(weaponAffix)) battleCommand.user.RemoveBuff(weaponAffix);
                StartCoroutine(OnFinishOneCommand());
            }, "人类武器");
        }
        else if (battleCommand.originType == BattleCommanType.TankWeapon) // 战车武器攻击
        {
            if (battleCommand.user.tankStat != null)
            {
                // Broken equipment is checked before ammo, so a broken weapon with no ammo reports
                // as broken.
                if (battleCommand.itemInstance.tankSituation == TankEquipSituation.Broken)
                {
                    BattleMsgPanel.GetInstance().Open(string.Format("{0}被破坏，无法使用！", StringUtil.GetNameById(battleCommand.itemInstance.id)), true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
                    return;
                }
                if (battleCommand.itemInstance.ammoNum == 0)
                {
                    BattleMsgPanel.GetInstance().Open(string.Format("{0}没有弹药，无法使用！", StringUtil.GetNameById(battleCommand.itemInstance.id)), true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
                    return;
                }
                // The affix is added before the config lookup, so the missing-config callback
                // below has to remove it too, which it does.
                string affixId = battleCommand.itemInstance.affixId;
                if (!string.IsNullOrEmpty(affixId))
                    battleCommand.user.AddBuffWithIntensity(affixId, 1, battleCommand.itemInstance.affixStar);
                if (!DataUtil.TryGetItemData(battleCommand.originId, out ItemData itemData)) // 缺配置 → 正常收尾
                {
                    ExecActionOrFinish(null, battleCommand, () =>
                    {
                        if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                        StartCoroutine(OnFinishOneCommand());
                    }, "战车武器(缺配置 originId=" + battleCommand.originId + ")");
                    return;
                }
                // The skill use is spent only after the broken, ammo and config checks have
                // passed; hunter_0002 is applied before the decrement.
                if ( battleCommand.skillInstance != null)
                {
                    BuffUtil.hunter_0002(battleCommand);
                    battleCommand.skillInstance.useTimesLeft--;
                    TeamBattleClient.BroadcastCost(battleCommand.user, "Skill", battleCommand.skillInstance.id, battleCommand.skillInstance.useTimesLeft);
                }
                string weaponAffix = itemData.weaponAffixId;
                if (!string.IsNullOrEmpty(weaponAffix))
                    battleCommand.user.AddBuffWithIntensity(weaponAffix, 1, 1);
                ExecActionOrFinish(itemData.gameObject, battleCommand, () =>
                {
                    if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                    if (!string.IsNullOrEmpty(weaponAffix)) battleCommand.user.RemoveBuff(weaponAffix);
                    StartCoroutine(OnFinishOneCommand());
                }, "战车武器");
            }
            else // 没有战车了
            {
                StartCoroutine(OnFinishOneCommand());
            }
        }
        else if (battleCommand.originType == BattleCommanType.TankAmmo) // 战车开主炮（炮弹）
        {
            if (battleCommand.user.tankStat != null)
            {
                // 主炮破坏直接拦截
                var cannonSlot = battleCommand.user.tankStat.holes != null && battleCommand.user.tankStat.holes.Length > 0 ? battleCommand.user.tankStat.holes[0] : null;
                if (cannonSlot == null || cannonSlot.tankSituation == TankEquipSituation.Broken)
                {
                    BattleMsgPanel.GetInstance().Open("主炮破坏，不能使用炮弹！", true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
                    return;
                }
                // For ammo ids that IsPoyingAmmoId accepts, a WorldBossPoyingScope is attached to
                // the command and affixId is set to null, so the cannon affix is never added or
                // removed for that shot.
                bool wbPoying=BattleTuning.IsPoyingAmmoId(battleCommand.originId);if(wbPoying) battleCommand.wbPoyingScope=new HunterNet.WorldBoss.WorldBossPoyingScope(battleCommand, cannonSlot);string affixId = wbPoying ? null : cannonSlot.affixId;
                if (!string.IsNullOrEmpty(affixId))
                    battleCommand.user.AddBuffWithIntensity(affixId, 1, cannonSlot.affixStar);
                // Same pattern as the tank weapon branch: when the item config is missing, the
                // callback still removes the cannon affix.
                if (!DataUtil.TryGetItemData(battleCommand.originId, out ItemData itemData)) // 缺配置 → 正常收尾
                {
                    ExecActionOrFinish(null, battleCommand, () =>
                    {
                        if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                        StartCoroutine(OnFinishOneCommand());
                    }, "战车弹药(缺配置 originId=" + battleCommand.originId + ")");
                    return;
                }
                string weaponAffix = itemData.weaponAffixId;
                if (!string.IsNullOrEmpty(weaponAffix))
                    battleCommand.user.AddBuffWithIntensity(weaponAffix, 1, 1);
                ExecActionOrFinish(itemData.gameObject, battleCommand, () =>
                {
                    if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                    if (!string.IsNullOrEmpty(weaponAffix)) battleCommand.user.RemoveBuff(weaponAffix);
                    StartCoroutine(OnFinishOneCommand());
                }, "战车弹药");
            }
            else // 没有战车了
            {
                StartCoroutine(OnFinishOneCommand());
            }
        }
        else if (battleCommand.originType == BattleCommanType.HumanItem) // 人类道具/药剂
        {
            // A missing item config passes null, leaving ExecActionOrFinish to handle it together
            // with the label.
            DataUtil.TryGetItemData(battleCommand.originId, out ItemData itemData);
            ExecActionOrFinish(itemData != null ? itemData.gameObject : null, battleCommand, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            }, "人类道具 originId=" + battleCommand.originId);
        }
        else if (battleCommand.originType == BattleCommanType.HumanSkill) // 人类技能
        {
            // Skills are looked up in the skill config table by originId, not in the item table.
            DataUtil.TryGetSkillConfig(battleCommand.originId, out SkillConfig skillConfig);
            ExecActionOrFinish(skillConfig != null ? skillConfig.gameObject : null, battleCommand, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            }, "人类技能 originId=" + battleCommand.originId);
        }
        else if (battleCommand.originType == BattleCommanType.Fangyu) // 防御
        {
            // Defend only shows a message here; this method sets no defend state.
            string msg = string.Format("{0}在防御", battleCommand.user.battlerName);
            BattleMsgPanel.GetInstance().Open(msg, true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
        }
        else if (battleCommand.originType == BattleCommanType.Yanhu) // 掩护
        {
            string msg = string.Format("{0}在掩护", battleCommand.user.battlerName);
            BattleMsgPanel.GetInstance().Open(msg, true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
        }
        else if (battleCommand.originType == BattleCommanType.Idel) // 发呆
        {
            // Idle text comes from bcText, appended after the battler's name.
            string msg = string.Format("{0} {1}", battleCommand.user.battlerName, battleCommand.bcText);
            BattleMsgPanel.GetInstance().Open(msg, true, () => { StartCoroutine(OnFinishOneCommand()); }, false);
        }
        else if (battleCommand.originType == BattleCommanType.Escape) // 逃跑
        {
            string msg = string.Format("{0}逃跑了...", battleCommand.user.battlerName);
            AudioSEManager.GetInstance().OnEscape();
            // The escape roll happens in the panel's close callback, after the escape message has
            // been shown.
            BattleMsgPanel.GetInstance().Open(msg, true, () =>
            {
                // Example: three enemy entries without beituxi give 1 - 0.3 = 0.7.
                float runawayRate = GetRunawayRate();
                // When banEscape is set, the attempt always fails; otherwise a uniform roll below
                // the rate succeeds.
                if (!BattleParam.banEscape && Random.Range(0f, 1f) < runawayRate)
                {
                    // On success the battle ends after 0.1 s and OnFinishOneCommand is never
                    // started for this command.
                    WaitCommon(0.1f, () => { OnBattleEnd(true); });
                }
                else
                {
                    // On failure all clients are told to show the same surrounded message, and
                    // only then is the command finished.
                    TeamBattleClient.BroadcastAct(battleCommand.user, "EscapeFail", "", null); // 协作：各方同样"被包围"
                    BattleMsgPanel.GetInstance().Open(string.Format("但{0}被怪物包围了！", battleCommand.user.battlerName), false, () => { StartCoroutine(OnFinishOneCommand()); }, false);
                }
            }, false);
        }
        else
        {
            // originType 不在分支表里 → 跳过演出直接收尾，否则本回合永不结算
            Debug.LogWarning($"[Battle] 没有对应执行分支的指令类型 originType={battleCommand.originType} id={battleCommand.originId} user={battleCommand.user?.battlerName} → 跳过演出直接收尾（否则整回合永不结算）");
            StartCoroutine(OnFinishOneCommand());
        }
    }

    //获取基础逃跑率
    private float GetRunawayRate()
    {
        // Starts at 1 and subtracts 0.1 for each enemy entry in commandingBattlers whose beituxi
        // count comes back null. Example: four enemy entries, one of them with beituxi, give 1 -
        // 0.3 = 0.7. Nothing clamps the result, so eleven such entries give about -0.1, which no
        // roll can beat.
        float ans = 1f;
        foreach (var commandingBattler in commandingBattlers)
        {
            var battler = commandingBattler.Item1;
            if (battler.battlerTeam == BattlerTeam.Enemy)
            {
                if (battler.GetBuffNum(BuffID.beituxi) == null)
                {
                    ans -= 0.1f;
                }
            }
        }
        return ans;
    }

    //逐个执行 commandingBattlers里的指令
    private void HandleBattlerCommand()
    {
        // 本场已开始结算就丢弃本回合剩余指令，不再开新的出招窗
        if (_settleStarted)
        {
            if (commandingBattlers.Count > 0)
                Debug.Log("[Battle] 本场已在结算 → 丢掉本回合剩余 " + commandingBattlers.Count + " 条指令（不再派发、也不开新的出招窗）");
            // The queue is cleared, not only skipped, so a later call finds it empty.
            commandingBattlers.Clear();
            return;
        }
        // A true result means WbAdvanceExtraAction has taken over this step, so nothing else is
        // started.
        if (WbAdvanceExtraAction()) return;
        if (commandingBattlers.Count == 0)
        {
            // An empty queue means every command of the round has run, so the round tail starts.
            BeginRoundTail();
        }
        else
        {
            StartCoroutine(HandleBattlerCommandCoroutine());
        }
    }

    private void BeginRoundTail()
    {
        // Returns without starting a second tail while one is pending, while teammate playback is
        // pending, or once settlement has begun; _roundTailPending is cleared again only in
        // OpenRoundCommandWindow.
        if (_roundTailPending || _matePlaybackWaiting || _settleStarted)
        {
            return;
        }
        _roundTailPending=true;
        StartCoroutine(HandleBattlerCommandLastCoroutine());
    }

    private IEnumerator HandleBattlerCommandLastCoroutine()
    {
        // The turn is captured so that later callbacks can tell whether turnNum has moved on in
        // the meantime.
        int endingRound = turnNum;
        // Guards against the onBigTurnEnd callback running its body more than once.
        bool completed = false;
        yield return new WaitForSeconds(0.2f);

        // Raised here and read once through GetClearFlag.
        BigTurnEndClearFlag = true;

        List<Battler> checkBuffList = new List<Battler>();
        // A copy is made because HandleCheckBuff consumes its list with RemoveAt(0).
        checkBuffList.AddRange(battlers);
        // Fixed order: big-turn buff checks for each battler, then death checks, then legend
        // mutation, then onBigTurnEnd, each step starting the next from its callback.
        HandleCheckBuff(checkBuffList, () =>
        {
            BattleManager.GetInstance().CheckDeath(() =>
            {
                CheckLegendLevelUp(() =>
                {
                    onBigTurnEnd(endingRound, () =>
                    {
                        if (completed || _settleStarted || turnNum != endingRound)
                        {
                            return;
                        }
                        completed = true;
                        UnityAction openNextRound = () =>
                        {
                            // Checked again at call time, because WorldBossBattle.RoundEnd may
                            // call this later.
                            if (!_settleStarted && turnNum == endingRound) OnBattleStartPlayerOperation();
                        };
                        if (HunterNet.WorldBoss.WorldBossBattle.Active)
                            HunterNet.WorldBoss.WorldBossBattle.RoundEnd(this, endingRound, openNextRound);
                        else
                            openNextRound();
                    });
                });
            });
        });
    }

    /// <summary>续战：开打第一件事——把本地存的那份现场贴到场上（见 BattleSnapshot）。
    /// 放在点名**之前**；成功后回合号一起接回。</summary>
    private void ApplyRestoreAtBattleStart()
    {
        if (HunterNet.WorldBoss.WorldBossBattle.Active)
            return; // 世界 BOSS 不从本地现场续战

        // Nothing pending means a normal fresh start.
        if (!BattleSnapshotFeature.HasPending)
        {
            return;
        }
        // The pending turn is taken before applying; it is used only when the apply succeeds, and
        // a value of 0 or less keeps the current turnNum.
        int restoreTurn = BattleSnapshotFeature.PendingTurn;
        if (BattleSnapshotFeature.TryApplyPending(this))
        {
            // 回合号和战场现场成套恢复
            if (restoreTurn > 0) turnNum = restoreTurn;
            // The empty callback means this message does not drive the flow.
            BattleMsgPanel.GetInstance().Open("战斗继续！", true, () => { }, false);
            Debug.Log($"[战斗快照] 续战：现场已在第一回合出招前贴回（回合={restoreTurn}）");
        }
    }

    /// <summary>本场现场归档：在大回合起点登记一次现场（见 <see cref="BattleSnapshotFeature.NoteTurnStart"/>）。</summary>
    private void RecordSnapshotAtBattleStart()
    {
        // Delegates to NoteTurnStart; OpenRoundCommandWindow also calls it every round.
        BattleSnapshotFeature.NoteTurnStart(this);
    }

    /// <summary>
    /// Order: restore any snapshot, check whether the player side is gone, advance the turn, then
    /// open the command window unless viewer mode or teammate playback stops it.
    /// </summary>
    private void OnBattleStartPlayerOperation()
    {
        if (_matePlaybackWaiting)
        {
            return;
        }

        // Runs on every call, but returns at once unless a snapshot is pending. Example:
        // restoreTurn 3 sets turnNum to 3, and the increment below makes it 4 before the window
        // opens.
        ApplyRestoreAtBattleStart();

        //没有玩家单位，战斗结束
        if (turnNum > 0 && !_settleStarted)
        {
            // Skipped while turnNum is 0, so the first call never settles; settlement is tried
            // only when no player units are left.
            CountBattleSides(out int pCnt, out int eCnt);
            if (pCnt <= 0 && TrySettleBattle(pCnt, eCnt))
            {
                return;
            }
        }

        turnNum++;

        if (ViewerMode)
        {
            // 观众模式：出招/点名/读秒都归服务端，本机不开出招流程
            Debug.Log("[Battle] 观众模式：本机不走大回合出招流程（点名/开窗/读秒都归服务端）turn=" + turnNum);
            return;
        }

        if (WaitMatePlaybackBeforeNextRound())
        {
            return;
        }

        OpenRoundCommandWindow();
    }

    private void OpenRoundCommandWindow()
    {
        // Clearing this lets the next BeginRoundTail start its coroutine.
        _roundTailPending=false;
        // 协作集体读秒的起点：发 turnStart 给全体
        TeamBattleClient.BroadcastTurnStart(turnNum);
        // Both arena and regular rounds start the command phase before their window opens.
        BeginCommandPhase();
        // 竞技场：双方一口气摆好全部指令，没有点名
        if (BattleRules.LocalArena) { OpenArenaCommandWindow(); return; }

        BattleSnapshotFeature.NoteTurnStart(this); // 本场若还没记过，再补记本回合
        // A true result from ConsumeAbortAtTurn stops this round's command window from opening.
        if (TeamBattleClient.ConsumeAbortAtTurn()) return;
        // With no unit waiting for a command, nothing is opened.
        Battler ready = NextCommandBattler();
        if (ready == null) return;
        // Branch for units controlled by a teammate: AI takeover, lockstep menu, or waiting on the
        // idle timer.
        if (TeamBattleClient.IsRemoteControlled(ready))
        {
            // 队友已确认掉线 ⇒ 不再通知队友选指令、立刻走 AI 接管
            if (TeamBattleClient.IsMateOffline(TeamBattleClient.OwnerOf(ready)))
            {
                Debug.Log("[TeamBattle] 队友已确认掉线 → 大回合入口直接托管" + TeamBattleClient.WhoOf(ready));
                // AutoConfirm picks the command in place of the teammate.
                AutoConfirm(ready);
                return;
            }
            if (AutoRestRemotePhase)
            {
                Debug.Log("[TeamBattle] 队友已超时 → 替队友自动出招（整队）" + TeamBattleClient.WhoOf(ready));
                AutoConfirm(ready);
                return;
            }
            // yourTurn is sent only outside lockstep; in lockstep all sides share one window.
            if (!LockstepWindow) TeamBattleClient.BroadcastAct(ready, "yourTurn", "", null); // 通知队友轮到其出招
            if (LockstepWindow)
            {
                // 锁步共享窗：轮到的是队友单位时，本机若还有待指挥单位就照样开出招菜单；
                // 没有则保留读秒等队友出招
                Battler localToAct = GetPlayerBattlerThatNoCommand();
                // A local unit gets the menu only if it exists and its GameObject is active;
                // otherwise the idle timer keeps waiting for the teammate.
                if (localToAct != null && localToAct.gameObject != null && localToAct.gameObject.activeInHierarchy)
                {
                    Debug.Log("[TeamBattle] ★锁步共享窗：这一趟轮到的是**队友单位** " + TeamBattleClient.WhoOf(ready)
                        + " ⇒ 不就此收手，继续给**本机**开出招菜单：下一位=" + TeamBattleClient.WhoOf(localToAct)
                        + "（2026-10-05 修：原来在这里直接 return ⇒ 主机菜单永远不开、只能等倒计时）");
                    BattleMsgPanel.GetInstance().Close();
                    BattleMenuPanel.GetInstance().Active(localToAct);
                    StartIdleTimer(localToAct);
                    return;
                }
                Debug.Log("[TeamBattle] ★锁步共享窗：这一趟轮到队友单位 " + TeamBattleClient.WhoOf(ready)
                    + "，而**本机已没有待指挥单位**（都交完/都阵亡）⇒ 保留读秒，等队友出招");
            }
            // The idle timer covers the teammate's command time, and a received command stops it.
            StartIdleTimer(ready); // 对方的操作超时也按"让过"兜底；收到指令即停
            return;
        }
        // Units under AI takeover skip the menu and are confirmed at once.
        if (IsAiTakeover(ready)) { BattleMsgPanel.GetInstance().Close(); AutoConfirm(ready); return; } // 托管参战：走 AI 指挥
        // The menu is activated before the message panel closes, and the idle timer starts last.
        BattleMenuPanel.GetInstance().Active(ready);
        BattleMsgPanel.GetInstance().Close();
        StartIdleTimer(ready);
    }

    /// <summary>
    /// Only battlers whose tankStat.dipanId is tank_ltcj are moved; a null tankStat yields null and
    /// is skipped. Only local x changes: -0.28 for enemies, 0.28 for every other team; y and z are
    /// kept.
    /// </summary>
    internal void AlignArenaThunderTanks()
    {
        // 雷暴战车按所在阵营贴住视框边缘
        foreach (Battler battler in battlers)
        {
            if (battler.tankStat?.dipanId != "tank_ltcj")
            {
                continue;
            }
            Transform tank = battler.transform.Find("TankInstance");
            if (tank == null)
            {
                continue;
            }
            Vector3 position = tank.localPosition;
            position.x = battler.battlerTeam == BattlerTeam.Enemy ? -0.28f : 0.28f;
            tank.localPosition = position;
            // KeepInFrame is called only when a ThunderBattleFrame component is present.
            tank.GetComponent<ThunderBattleFrame>()?.KeepInFrame(battleCamera);
        }
    }

    // 竞技场大回合入口
    private void OpenArenaCommandWindow()
    {
        // Without a ready opponent the preview ends with 0 and 0 and no window opens.
        if (!BattleRules.PvpOppReady)
        {
            HunterArenaPreview.End(this, 0, 0);
            return;
        }
        CountBattleSides(out int arenaPlayerCount, out int arenaEnemyCount);
        // A finished side settles the battle before any arena window opens.
        if (TrySettleBattle(arenaPlayerCount, arenaEnemyCount)) return;
        if (HunterArenaPreview.UsesEngineProbe) return;
        if (HunterArenaPreview.InOnlineMatch)
        {
            // Online matches open their own first round and skip the local menu.
            HunterArenaPreview.OpenOnlineFirstRound(this);
            return;
        }
        // 自动化检查：直接确认全部指令
        if (HunterArenaPreview.AutomateCommandsForCheck)
        {
            // The automated check confirms all commands without showing a menu.
            OnPlayerOkAllCommand();
            return;
        }
        BattleMsgPanel.GetInstance().Close();
        BattleMenuPanel.GetInstance().Active(NextCommandBattler());
    }

    internal void OpenOnlineCommandMenu()
    {
        // The queue is cleared before the command phase begins, so commands from the previous
        // round don't carry over.
        commandingBattlers.Clear();
        BeginCommandPhase();
        BattleMsgPanel.GetInstance().Close();
        Battler owned = NextCommandBattler();
        if (owned != null) BattleMenuPanel.GetInstance().Active(owned);
    }

    /// <summary>
    /// Subtracts what the player side's queued commands already request for the same item. Example:
    /// item.num 5 with queued requests of 2 and 1 leaves 2; over-reservation is clamped to 0.
    /// </summary>
    internal int AvailableArenaItemCount(ItemInstance item)
    {
        // 扣掉己方已下指令请求的同物品数量
        int reserved = commandingBattlers.Where(entry => entry.Item1.battlerTeam == BattlerTeam.Player)
            .SelectMany(entry => entry.Item2).Where(command => command?.itemInstance == item)
            .Sum(HunterArenaControls.RequestedItemCount);
        return Mathf.Max(0, item.num - reserved);
    }

    /// <summary>
    /// True only while replay-only mode is on and this exact command is the one executing.
    /// </summary>
    internal bool IsCurrentArenaReplay(BattleCommand command) { return _replayOnly && _executingCommand == command; }

    internal void EndArenaReplayAction()
    {
        _replayOnly = false;
        _executingCommand = null;
    }

    /// <summary>
    /// Each living actor with UsesActorBattleRules is handled in turn, on the enemy side only
    /// unless the automated check is on. An actor with no usable attack defends; otherwise its
    /// targets are resolved and the coroutine waits for that callback before queueing the command
    /// and moving to the next actor. All queued commands run together at the end.
    /// </summary>
    private IEnumerator QueueArenaCommands()
    {
        bool autoCheck = HunterArenaPreview.AutomateCommandsForCheck;
        // 自动化检查时为双方排指令，否则只为敌方排；取每个角色第一条可用的进攻指令
        foreach (Battler actor in battlers.Where(b => b != null && b.UsesActorBattleRules && b.GetHp() > 0 &&
            (autoCheck || b.battlerTeam == BattlerTeam.Enemy)))
        {
            // Page 0 with a size of 99 takes every attack entry in one page.
            var (atk, _) = actor.GetBattleCommandPageAtk(0, 99); // 防御是独立项，不属于可编号进攻
            BattleCommand command = BattleCommand.PickFirstUsableCommand(atk);
            if (command == null)
            {
                OnNewBattleCommand(actor, BattleCommand.NewForFangyu(actor));
                continue;
            }
            bool ready = false;
            HunterArenaPreview.ResolveTargets(this, command, targets => { command.targets = targets; ready = true; }, null);
            // The coroutine yields only when target resolution hasn't already called back
            // synchronously.
            if (!ready) yield return new WaitUntil(() => ready);
            OnNewBattleCommand(actor, command);
        }
        // Runs only after every actor has a queued command.
        ExecuteQueuedCommands();
    }

    // 传说级敌人 HP 低于阈值时突变：按概率提升传说等级并换一条随机传说词条，回满血
    private bool HandleLegendLevelUp(Battler legendOne)
    {
        // With mutation turned off this always returns false; the log line appears only when the
        // HP rate is already below the threshold.
        if (!BattleTuning.EnemyBattleMutate)
        {
            if (legendOne != null && legendOne.GetHpRate() < BattleTuning.MutateHpThresholdRatio)
                Debug.Log("[突变] 战斗中突变已关闭（BattleTuning.EnemyBattleMutate=false）→ 跳过本次突变：" + legendOne.battlerName);
            return false;
        }
        if (legendOne.GetHpRate() >= BattleTuning.MutateHpThresholdRatio)
        {
            return false;
        }
        // Setting this flag makes CheckLegendLevelUp skip the enemy afterwards, so each enemy
        // mutates once unless legend_bumie clears it below.
        legendOne.isLegendLevelUp = true;
        int legendLevelUpNum = 0;
        // A single roll picks the level gain. Example: MutateDoubleChance 0.1 and
        // MutateSingleChance 0.3 give +2 below 0.1, +1 from 0.1 to below 0.4, and 0 above that.
        // With a gain of 0 the affix is still replaced and HP refilled.
        float randomValue = Random.Range(0f, 1f);
        if (randomValue < BattleTuning.MutateDoubleChance)
        {
            legendLevelUpNum = 2;
        }
        else if (randomValue < BattleTuning.MutateDoubleChance + BattleTuning.MutateSingleChance)
        {
            legendLevelUpNum = 1;
        }
        legendOne.legendLevel += legendLevelUpNum;
        // The level is capped at StarConfig.LegendMaxLevel.
        if (legendOne.legendLevel > StarConfig.LegendMaxLevel)
        {
            legendOne.legendLevel = StarConfig.LegendMaxLevel;
        }
        // A positive GameSetting.LEGEND_LEVEL overrides both the rolled level and the cap.
        if (GameSetting.LEGEND_LEVEL > 0)
        {
            legendOne.legendLevel = GameSetting.LEGEND_LEVEL;
        }
        // The previous legend affix buff is removed before a new random one is added.
        if (!string.IsNullOrEmpty(legendOne.legendAffixId))
        {
            legendOne.RemoveBuff(legendOne.legendAffixId);
        }
        legendOne.legendAffixId = DataUtil.GetRandomLegendAffixId();
        legendOne.AddBuffWithIntensity(legendOne.legendAffixId, 1, 1);
        // legend_bumie clears the flag, so that enemy can mutate again the next time its HP drops
        // below the threshold.
        if(BuffID.legend_bumie.Equals(legendOne.legendAffixId)){
            legendOne.isLegendLevelUp=false;
        }
        // HP is refilled to GetEnemyHpMax.
        legendOne.enemyHp=legendOne.GetEnemyHpMax();
        return true;
    }
    private void CheckLegendLevelUp(UnityAction onfinish)
    {
        // These encounters skip mutation but still continue the chain through onfinish.
        if (HunterNet.WorldBoss.WorldBossBattle.Active || SoluChapterContent.IsSoluEncounter(BattleParam.locId, BattleParam.enemyGroupPrefab?.name))
        {
            // 世界 BOSS 与剧情遭遇战不做局内突变
            onfinish();
            return;
        }
        bool isLevelUp = false;
        List<Battler> levelUpList = null;
        foreach (Battler battler in battlers)
        {
            // Only enemies with a legend level that haven't mutated yet are checked.
            if (battler.battlerTeam == BattlerTeam.Enemy
            && battler.legendLevel > 0
            && !battler.isLegendLevelUp)
            {
                if (HandleLegendLevelUp(battler))
                {
                    isLevelUp = true;
                    (levelUpList ?? (levelUpList = new List<Battler>())).Add(battler);
                }
            }
        }
        if (isLevelUp)
        {
            foreach (var row in levelUpList)
                TeamBattleClient.BroadcastAct(row, "legend", row.legendLevel.ToString() + "@" + row.enemyHpMax.ToString() + "@" + row.legendAffixId, null);
            // onfinish runs 0.5 s after the mutation message closes.
            BattleMsgPanel.GetInstance().Open("传说级敌人变异了", true, () => { WaitCommon(0.5f, onfinish); }, false);
        }
        else
        {
            onfinish();
        }
    }

    /// <summary>
    /// Works through the list one battler at a time: runs the BigTurnEnd buff removal, then
    /// zhongsuan, and calls itself from zhongsuan's callback. An empty list calls onfinish at once,
    /// and the chain stops if zhongsuan never calls back.
    /// </summary>
    private void HandleCheckBuff(List<Battler> checkBuffList, UnityAction onfinish)
    {
        if (checkBuffList.Count > 0)
        {
            var checkone = checkBuffList[0];
            checkBuffList.RemoveAt(0);
            CheckBuffRemove(BuffRemoveType.BigTurnEnd, checkone);
            BuffUtil.zhongsuan(checkone,
                    () =>
                    {
                        HandleCheckBuff(checkBuffList, onfinish);
                    }
            );
        }
        else
        {
            onfinish();
        }
    }
}
