/*
 * Core battle flow of BattleManager, a scene singleton. Start resets rewards, places units, hides
 * the enemies and waits until every enemy group has appeared before the first round. Each round,
 * units get commands from the menu, a teammate or AI until NextCommandBattler finds none. Queued
 * commands then run one at a time through HandleBattlerCommandCoroutine, which resolves targets
 * before handing off to HandleActionPlayer. OnFinishOneCommand checks for settlement before
 * continuing. OnBattleEnd settles once, granting experience, gold and drops on a win, then unloads
 * the battle scene; _settleStarted guards every step against running twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using HunterNet.WorldBoss;

public partial class BattleManager : MonoBehaviour
{
    static BattleManager instance;

    internal static BattleManager GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        // Cleared only while this object is still the registered instance, so a newer manager's
        // registration is kept.
        if (instance == this) instance = null;
    }

    // ── 场景引用（inspector / 宿主搭场景时赋值）──
    [SerializeField] internal UnityEngine.UI.Graphic battleCanvas;
    [SerializeField] internal Camera battleCamera;
    [SerializeField] internal GameObject battlerParent;
    [SerializeField] internal Vector3 enemyGroupPos;
    /// <summary>空手动作（I_Action 所在对象）。</summary>
    [SerializeField] internal Component playerEmptyAction;

    // ── 回合与指令 ──
    internal int turnNum;
    internal static bool ViewerMode;
    internal static bool IsArenaVisualReplay;
    static bool BigTurnEndClearFlag;
    /// <summary>场上还活着的单位（我方在前，敌人按到达序）。</summary>
    internal List<Battler> battlers = new List<Battler>();
    /// <summary>
    /// Commands in confirmation order, grouped by unit; the coroutine takes from the front, and one
    /// unit may hold several commands.
    /// </summary>
    List<(Battler, List<BattleCommand>)> commandingBattlers = new List<(Battler, List<BattleCommand>)>();
    /// <summary>
    /// Set once settlement or the arena end begins; the command loop and settlement both check it
    /// so nothing runs twice.
    /// </summary>
    bool _settleStarted;
    bool _roundTailPending;
    bool _matePlaybackWaiting;
    bool _replayOnly;
    /// <summary>
    /// The command being performed; OnFinishOneCommand clears it.
    /// </summary>
    BattleCommand _executingCommand;

    /// <summary>队友超时：替队友自动出招。</summary>
    bool AutoRestRemotePhase
    {
        get
        {
            // True only in a team battle, during the turn recorded as the teammate's timeout.
            return TeamBattleClient.InTeam && _remoteTimedOutTurn == turnNum;
        }
    }

    /// <summary>锁步共享出招窗。</summary>
    bool LockstepWindow
    {
        get
        {
            // 组队中继逐个点名（yourTurn），不开锁步共享窗
            return false;
        }
    }

    // ── 敌人只数定案（-1 = 未定案）──
    static GameObject _pickDecidedGroup;
    static int _pickDecidedCount = -1;

    // ── 怪逐个出现 ──
    List<List<Battler>> _mirrorAppearGroups = new List<List<Battler>>();
    /// <summary>
    /// Runs in parallel with _mirrorAppearGroups: index i holds the enemy id of group i.
    /// </summary>
    List<string> _mirrorAppearGroupIds = new List<string>();
    Coroutine _mirrorAppearCo;
    float _mirrorAppearStep = 0.3f;
    const float MirrorAppearCurtainSec = 0.5f;
    /// <summary>
    /// Pause after the last group appears, before the first round's commands.
    /// </summary>
    const float MirrorAppearMsgSec = 1f;

    // ── 布阵 ──
    Dictionary<string, int> enemyNameDic = new Dictionary<string, int>();
    int playerInitCount;
    /// <summary>
    /// Vertical spacing between player units, used by GetPlayerInitPos.
    /// </summary>
    const float RemoteUnitGap = 1.2f;
    const float RemoteColumnX = 5f;

    // 回合末过期的 Buff
    static readonly string[] BigTurnEndBuffs = { BuffID.fangyu, BuffID.yanhu };

    /// <summary>开战：摆我方、建敌人，敌人逐组出场后开第一回合。</summary>
    IEnumerator Start()
    {
        // Reward totals are reset first so nothing carries over from an earlier battle.
        BattleParam.exp = 0;
        BattleParam.gold = 0;
        BattleParam.getItems.Clear();
        if (BattleRules.Friendly) BattleFriendlySnapshot.Capture();   // 友好对战：开打前拍快照
        ServerBattleDropClient.BeginBattle();   // 联网时本场装备掉落交服务端结算
        TeamBattleClient.OnBattleStart();
        // Player units are placed before enemies, which keeps players at the front of battlers.
        InitBattlerPlayer();
        InitEnemies();
        TeamBattleClient.OnBattleReady(this);
        StartMirrorEnemyAppear();
        // Blocks until every enemy group has been revealed.
        yield return new WaitUntil(() => _mirrorAppearGroups.Count == 0);
        yield return new WaitForSeconds(MirrorAppearMsgSec);
        OnBattleStartPlayerOperation();
    }

    /// <summary>敌群的子物体就是本场的敌人：按定案只数裁掉多余的，其余先藏起来，按种类分组等出场。</summary>
    void InitEnemies()
    {
        // Enemies come from the EnemyGroup child of battlerParent; without it, the battle starts
        // with no enemies.
        var group = battlerParent.transform.Find("EnemyGroup");
        if (group == null) return;
        // A decided count of 0 or less keeps every child; e.g. pick 2 with 4 children keeps
        // indices 0 and 1 and destroys 2 and 3. Index i counts every child, including those
        // without a Battler.
        int pick = ConsumeDecidedEnemyPick(BattleParam.enemyGroupPrefab);
        var trimmed = new List<GameObject>();
        for (int i = 0; i < group.childCount; i++)
        {
            var battler = group.GetChild(i).GetComponent<Battler>();
            if (battler == null) continue;
            if (pick > 0 && i >= pick)
            {
                trimmed.Add(battler.gameObject);
                continue;
            }
            battler.battlerTeam = BattlerTeam.Enemy;
            battler.battleSeq = GetEnemyCount();
            battler.InitForEnemy(false);
            GoldBattleFacts.NewLife(battler.GetInstanceID());
            // The first enemy with an id gets 0, the next gets 1, and so on; e.g. three enemies
            // with the same id pass 0, 1 and 2 to GetSortName.
            enemyNameDic[battler.id] = enemyNameDic.TryGetValue(battler.id, out int n) ? n + 1 : 0;
            battler.battlerName += StringUtil.GetSortName(enemyNameDic[battler.id]);
            // Hidden until the reveal step shows its group.
            battler.gameObject.SetActive(false);
            battlers.Add(battler);
            // Grouping is by id, so enemies with the same id appear together even when they are
            // not adjacent children.
            int gi = _mirrorAppearGroupIds.IndexOf(battler.id);
            if (gi < 0)
            {
                _mirrorAppearGroupIds.Add(battler.id);
                _mirrorAppearGroups.Add(new List<Battler>());
                gi = _mirrorAppearGroups.Count - 1;
            }
            _mirrorAppearGroups[gi].Add(battler);
        }
        // Trimmed enemies never enter battlers or the appear groups.
        foreach (var go in trimmed) Destroy(go);
    }

    internal List<Battler> GetAliveBattlers(BattlerTeam team)
    {
        // Alive means HP above 0; each call returns a new list, so callers may keep or change it.
        return battlers.Where(b => b.battlerTeam == team && b.GetHp() > 0).ToList();
    }

    System.Collections.IEnumerator OnFinishOneCommand()
    {
        // Cleared before the short pause, so the finished command no longer counts as executing.
        _executingCommand = null;
        yield return new WaitForSeconds(0.1f);
        CountBattleSides(out int playerCount, out int enemyCount);
        // Stops when either side is empty or settlement has begun; otherwise the next command
        // runs.
        if (TrySettleBattle(playerCount, enemyCount)) yield break;
        HandleBattlerCommand();
    }

    /// <summary>取出队首的一条指令执行；使用者已倒下或没有目标可打就跳过。</summary>
    System.Collections.IEnumerator HandleBattlerCommandCoroutine()
    {
        yield return null;
        // When settlement has begun or the queue is empty, control returns to HandleBattlerCommand
        // to decide what follows.
        if (_settleStarted || commandingBattlers.Count == 0)
        {
            HandleBattlerCommand();
            yield break;
        }
        var (user, commands) = commandingBattlers[0];
        var command = commands[0];
        // The command is taken off before it runs, and the unit's entry is dropped once its last
        // command is taken.
        commands.RemoveAt(0);
        if (commands.Count == 0) commandingBattlers.RemoveAt(0);
        // A user no longer in battlers has been knocked out, and a false ResolveTargets means
        // there is nobody to act on, so the command is dropped.
        if (!battlers.Contains(user) || !ResolveTargets(command))
        {
            HandleBattlerCommand();
            yield break;
        }
        _executingCommand = command;
        HandleActionPlayer(command);
    }

    /// <summary>执行时定目标：全体打对面全部活着的；单体目标已倒下就换同一边活着的第一个，另一边有人在掩护时由他挡下。</summary>
    bool ResolveTargets(BattleCommand command)
    {
        // Self-range commands keep whatever targets they already have.
        if (command.originRange == AttackRange.Self) return true;
        var foeTeam = command.user.battlerTeam == BattlerTeam.Player ? BattlerTeam.Enemy : BattlerTeam.Player;
        if (command.originRange == AttackRange.All)
        {
            // All-range commands are retargeted to every living foe, so any chosen targets are
            // ignored.
            command.targets = GetAliveBattlers(foeTeam);
            return command.targets.Count > 0;
        }
        // A single-range command with no chosen target is skipped; if the target has died, the
        // first living unit on the same side stands in, e.g. with A dead and B and C alive, B
        // takes the hit.
        var target = command.targets != null && command.targets.Count > 0 ? command.targets[0] : null;
        if (target == null) return false;
        var alive = GetAliveBattlers(target.battlerTeam);
        if (!alive.Contains(target))
        {
            if (alive.Count == 0) return false;
            target = alive[0];
        }
        // Cover applies only to attacks from the other side: a different living unit on the
        // target's side that has the yanhu buff takes the hit instead.
        if (target.battlerTeam != command.user.battlerTeam)
        {
            var cover = alive.Find(b => b != target && b.GetBuffNum(BuffID.yanhu) != null);
            if (cover != null) target = cover;
        }
        command.targets = new List<Battler> { target };
        return true;
    }

    /// <summary>执行 actionObj 上的 I_Action；没有对象或动作时也必须回调 onFinish。</summary>
    void ExecActionOrFinish(GameObject actionObj, BattleCommand command, Action onFinish, string tag)
    {
        // onFinish runs at once when there is nothing to perform, which keeps the command loop
        // moving.
        var action = actionObj != null ? actionObj.GetComponent<I_Action>() : null;
        if (action == null)
        {
            Debug.LogWarning("[Battle] 没有可执行的动作（" + tag + "）→ 直接收尾");
            onFinish();
            return;
        }
        if (BattleRules.LocalArena && !IsCurrentArenaReplay(command)) BattleEventLog.AddAct(command); // 竞技场：每个动作记一笔（复播不记）
        action.ActionStart(command, onFinish);
    }

    void WaitCommon(float seconds, UnityAction onFinish)
    {
        // Wraps the UnityAction as an Action for WaitCoroutine.
        StartCoroutine(WaitCoroutine(seconds, () => onFinish()));
    }

    System.Collections.IEnumerator WaitCoroutine(float seconds, Action onFinish)
    {
        yield return new WaitForSeconds(seconds);
        onFinish();
    }

    /// <summary>结算（只一次）：战果、音效、胜利时经验金钱和掉落入档，然后回大地图。</summary>
    void OnBattleEnd(bool isEscape)
    {
        // The guard comes first, so repeated calls do nothing.
        if (_settleStarted) return;
        _settleStarted = true;
        TeamBattleClient.OnBattleEnd(isEscape);
        // Any commands still queued are dropped.
        commandingBattlers.Clear();
        CountBattleSides(out int playerCount, out int enemyCount);
        if (BattleRules.LocalArena) { HunterArenaPreview.End(this, playerCount, enemyCount); return; } // 竞技场按比分收场，没有战果
        // An escape is never a win, even when no enemies are left.
        bool isWin = !isEscape && playerCount > 0 && enemyCount <= 0;
        BattleSnapshotFeature.Clear();
        BattleResult.Fill(playerCount > 0, isWin);
        BattleEventHooks.EmitPhase("settle", isEscape ? "escape" : isWin ? "win" : "lose");
        if (!isEscape) BattleSEManager.GetInstance().OnBattleEnd(isWin, BattleParam.isBoss);
        // 联网且有击杀：先等服务端的掉落结算；离线时本机掉落照旧，当场往下走
        StartCoroutine(ServerBattleDropClient.Settle(isWin, () => ShowBattleEnd(isEscape, isWin)));
    }

    void ShowBattleEnd(bool isEscape, bool isWin)
    {
        // Win messages come from SettleWin; a loss without escape shows only 全灭了……, and an escape
        // returns with no message.
        var msgs = isWin ? SettleWin() : new List<string>();
        if (!isEscape && !isWin) msgs.Add("全灭了……");
        ShowMessages(msgs, 0, () =>
        {
            // The auto-walk encounter learns the outcome only after the last message closes.
            GameManager.GetInstance()?.AutoWalk?.EndEncounter(isWin);
            ReturnToMap();
        });
    }

    /// <summary>经验给每个活着的队员（升级时回复升级多出的血），金钱入账，掉落经 ItemGrant 入档。</summary>
    List<string> SettleWin()
    {
        // Gold is added to the save once, while every living player unit receives the full
        // experience amount rather than a share.
        var msgs = new List<string> { "战斗胜利！", "获得了 " + BattleResult.Exp + " 点经验值、" + BattleResult.Gold + "G！" };
        var savePlayer = SaveManager.GetSavePlayer();
        savePlayer.gold += BattleResult.Gold;
        bool levelUp = false;
        foreach (var b in GetAliveBattlers(BattlerTeam.Player))
        {
            var actor = b.actorStat;
            actor.exp += BattleResult.Exp;
            // Levels up until the cap or until the next threshold is out of reach; e.g. at level 2
            // with 55 exp, LevelExp(3) = 60 so nothing happens, but at 60 the unit reaches 3 and
            // LevelExp(4) = 120 stops the loop.
            while (actor.level < ConstantSet.MAX_ACTOR_LEVEL && actor.exp >= LevelExp(actor.level + 1))
            {
                actor.level++;
                // HP grows by the difference in max HP between the two levels, so damage already
                // taken stays rather than being healed.
                actor.hp += Battler.ActorHpMax(actor.level) - Battler.ActorHpMax(actor.level - 1);
                msgs.Add(b.GetBattlerName() + "升到了 " + actor.level + " 级！");
                levelUp = true;
            }
        }
        // The level-up sound plays once, however many units leveled.
        if (levelUp) BattleSEManager.GetInstance().OnLevelUp();
        foreach (var kv in BattleParam.getItems)
        {
            // Each drop is granted one piece at a time with num 1; e.g. a drop of 3 makes three
            // GrantToBagOrWarehouse calls.
            for (int i = 0; i < kv.Value.num; i++)
                ItemGrant.GrantToBagOrWarehouse(new ItemInstance { id = kv.Key, num = 1 });
            msgs.Add("得到了 " + StringUtil.GetNameById(kv.Key) + (kv.Value.num > 1 ? "×" + kv.Value.num : "") + "！");
        }
        return msgs;
    }

    /// <summary>升到 level 级所需的累计经验。</summary>
    static int LevelExp(int level)
    {
        // e.g. level 1 needs 0, level 2 needs 20, level 3 needs 60 and level 5 needs 200.
        return 10 * level * (level - 1);
    }

    void ShowMessages(List<string> msgs, int index, Action onFinish)
    {
        // Past the last message the recursion ends by calling onFinish; an empty list calls it at
        // once.
        if (index >= msgs.Count)
        {
            onFinish();
            return;
        }
        BattleEventHooks.EmitTip(msgs[index]);
        // The panel's close callback opens the next message, so the messages show one after
        // another.
        BattleMsgPanel.GetInstance().Open(msgs[index], index == 0, () => ShowMessages(msgs, index + 1, onFinish), false);
    }

    /// <summary>回大地图：战斗场景退场。</summary>
    void ReturnToMap()
    {
        if (BattleRules.Friendly) { BattleFriendlySnapshot.Restore(); BattleRules.ClearFriendly(); }   // 友好对战：结算完回滚
        TeamBattleClient.OnReturnToMap();
        // Unloads only the battle scene, asynchronously; other loaded scenes stay as they are.
        UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(SceneID.Battle);
    }

    bool WbAdvanceExtraAction()
    {
        if (!WorldBossBattle.Active) return false;
        throw new NotImplementedException();
    }

    /// <summary>回合末清点：没经击杀结算就倒下的单位退场。</summary>
    void CheckDeath(Action onFinish)
    {
        // ToList copies the matches first, so removing from battlers inside the loop is allowed.
        foreach (var b in battlers.Where(b => b.GetHp() <= 0).ToList())
        {
            battlers.Remove(b);
            // Only enemies are hidden; fallen player units stay visible.
            if (b.battlerTeam == BattlerTeam.Enemy) b.gameObject.SetActive(false);
        }
        onFinish();
    }

    /// <summary>大回合结束（本数据没有回合末的效果）。</summary>
    void onBigTurnEnd(int endingRound, Action onFinish)
    {
        // Arena round end is reported before onFinish, with the number of the round that is
        // ending.
        if (BattleRules.LocalArena) HunterArenaPreview.OnRoundEnd(endingRound);
        onFinish();
    }

    void CountBattleSides(out int playerCount, out int enemyCount)
    {
        playerCount = GetAliveBattlers(BattlerTeam.Player).Count;
        enemyCount = GetAliveBattlers(BattlerTeam.Enemy).Count;
    }

    /// <summary>本场已结算/结束时为 true。</summary>
    bool TrySettleBattle(int playerCount, int enemyCount)
    {
        // Returns false only while both sides have someone alive; a side count of 0 ends the
        // battle as a non-escape.
        if (_settleStarted) return true;
        if (playerCount > 0 && enemyCount > 0) return false;
        OnBattleEnd(false);
        return true;
    }

    bool WaitMatePlaybackBeforeNextRound()
    {
        // 队友的消息到达即应用，没有要等的回放
        return false;
    }

    void BeginCommandPhase()
    {
        // Starts an empty command queue for the round.
        commandingBattlers.Clear();
    }

    bool HasCommand(Battler battler)
    {
        return commandingBattlers.Any(entry => entry.Item1 == battler);
    }

    /// <summary>下一个该下指令的单位：活着、本回合还没指令；竞技场里敌方另行排指令。</summary>
    Battler NextCommandBattler()
    {
        // In the arena, enemies are left out here because QueueArenaCommands queues their
        // commands; elsewhere enemies come through here and go to AutoConfirm.
        return battlers.Find(b => b.GetHp() > 0 && !HasCommand(b) && (b.battlerTeam == BattlerTeam.Player || !BattleRules.LocalArena));
    }

    /// <summary>AI 出招：第一条能用的进攻指令（没有就防御），单体打对面随机一个活着的。</summary>
    void AutoConfirm(Battler battler)
    {
        var command = BattleCommand.PickFirstUsableCommand(battler.GetBattleCommandPageAtk(0, 99).Item1) ?? BattleCommand.NewForFangyu(battler);
        var foes = GetAliveBattlers(battler.battlerTeam == BattlerTeam.Player ? BattlerTeam.Enemy : BattlerTeam.Player);
        // All and Self ranges keep no chosen target here; ResolveTargets fills All at execution
        // time.
        if (command.originRange == AttackRange.Single && foes.Count > 0)
            command.targets = new List<Battler> { foes[UnityEngine.Random.Range(0, foes.Count)] };
        // Each AI choice goes on through NextOrExecute, which may AI-confirm the next enemy in
        // turn.
        OnNewBattleCommand(battler, command);
        NextOrExecute();
    }

    /// <summary>指令菜单确认了 battler 的指令。</summary>
    internal void OnCommandConfirmed(Battler battler, BattleCommand command)
    {
        if (TeamBattleClient.RelayCommand(battler, command)) return; // 被拉进队友战斗：指令交主机执行
        OnNewBattleCommand(battler, command);
        NextOrExecute();
    }

    void NextOrExecute()
    {
        // Order of checks: nobody left ends the command phase, enemies are AI-confirmed, teammate
        // units are asked remotely, and otherwise the menu opens for this unit.
        var next = NextCommandBattler();
        if (next == null)
        {
            OnPlayerOkAllCommand();
            return;
        }
        if (IsAiTakeover(next))
        {
            AutoConfirm(next);
            return;
        }
        if (TeamBattleClient.IsRemoteControlled(next)) { AskMate(next); return; }
        BattleMenuPanel.GetInstance().Active(next);
        StartIdleTimer(next);
    }

    Battler GetPlayerBattlerThatNoCommand()
    {
        // Like NextCommandBattler, but for player units only and leaving out units a teammate
        // controls.
        return battlers.Find(b => b.battlerTeam == BattlerTeam.Player && b.GetHp() > 0 && !HasCommand(b) && !TeamBattleClient.IsRemoteControlled(b));
    }

    /// <summary>出招读秒只在组队时有（队友超时按让过兜底）。</summary>
    void StartIdleTimer(Battler battler)
    {
        // Local player units get no timer; only units a teammate controls are timed.
        if (TeamBattleClient.IsRemoteControlled(battler)) StartCoroutine(MateIdleTimer(battler));
    }

    /// <summary>不由本机玩家指挥、走 AI 的单位（敌人）。</summary>
    bool IsAiTakeover(Battler battler)
    {
        // Every non-player unit counts as AI.
        return battler.battlerTeam != BattlerTeam.Player;
    }

    void OnPlayerOkAllCommand()
    {
        // In the local arena, QueueArenaCommands adds the opponent's commands first; otherwise
        // execution starts right away.
        if (BattleRules.LocalArena)
        {
            StartCoroutine(QueueArenaCommands());
            return;
        }
        ExecuteQueuedCommands();
    }

    void OnNewBattleCommand(Battler battler, BattleCommand command)
    {
        // Find returns a default tuple when nothing matches, so a null Item1 means the unit has no
        // entry yet.
        var entry = commandingBattlers.Find(e => e.Item1 == battler);
        if (entry.Item1 == null) commandingBattlers.Add((battler, new List<BattleCommand> { command }));
        else entry.Item2.Add(command);
        // 防御、掩护从下指令起生效到回合末
        if (command.originType == BattleCommanType.Fangyu) battler.AddBuffWithIntensity(BuffID.fangyu, 1, 1);
        else if (command.originType == BattleCommanType.Yanhu) battler.AddBuffWithIntensity(BuffID.yanhu, 1, 1);
    }

    void ExecuteQueuedCommands()
    {
        // The menu is released before the queue starts running.
        BattleMenuPanel.GetInstance().activeUI = null;
        BattleEventHooks.EmitPhase("order", turnNum.ToString());   // 本回合指令排好序，开始执行
        HandleBattlerCommand();
    }

    void CheckBuffRemove(BuffRemoveType type, Battler battler)
    {
        // Every call strips both buffs in BigTurnEndBuffs from the battler.
        foreach (var buffId in BigTurnEndBuffs) battler.RemoveBuff(buffId);
    }

    void ForceShowPendingMirrorEnemies(string reason)
    {
        // Counts the enemies that were still hidden and are now shown; enemies already visible add
        // nothing.
        int shown = battlers.Count(b => b.battlerTeam == BattlerTeam.Enemy && EnsureMirrorEnemyAppeared(b));
        if (shown > 0) Debug.Log("[Battle] " + reason + "：补显示 " + shown + " 只敌人");
    }

    bool BattleScreenInPlace()
    {
        // False when no canvas is assigned or it is inactive in the hierarchy.
        return battleCanvas != null && battleCanvas.gameObject.activeInHierarchy;
    }

    /// <summary>显示一只还藏着的敌人；原来藏着、现已显示时为 true。</summary>
    bool EnsureMirrorEnemyAppeared(Battler b)
    {
        if (b.gameObject.activeSelf) return false;
        b.gameObject.SetActive(true);
        return true;
    }

    Vector3 GetPlayerInitPos(int index)
    {
        // The player column sits at x = 3 and goes down from y = 1.8; e.g. index 2 is at y = -0.6.
        return new Vector3(3f, 1.8f - index * RemoteUnitGap, 0f);
    }

    // 下面两个不是协程：调用方丢弃返回值（_ = ...），必须当场做完并最终回调 onFinishAction。
    bool TryEquipmentDevourCombo(DamageInput damageInput, Action onFinishAction)
    {
        // 本数据里没有吞噬装备（EquipmentDevourCombat.TryCombo 不成立），照常收尾
        onFinishAction();
        return false;
    }

    /// <summary>目标被打倒：退场并报消息；敌人计经验金钱和掉落。没打倒直接收尾。</summary>
    bool TryApplyDamageOnKill(DamageInput damageInput, Action onFinishAction)
    {
        var defer = damageInput.defer;
        // Defenders already removed are skipped, so another hit on a knocked-out unit does not
        // grant rewards again.
        if (defer.GetHp() > 0 || !battlers.Contains(defer))
        {
            onFinishAction();
            return false;
        }
        // Removed before rewards and the message, so later target resolution and side counts leave
        // it out.
        battlers.Remove(defer);
        if (defer.battlerTeam == BattlerTeam.Enemy)
        {
            defer.gameObject.SetActive(false);
            var enemyConfig = DataUtil.GetEnemyConfigForBattle(defer.id);
            // Experience, gold and drops are computed from the enemy config and the defender's
            // legendLevel.
            HandleEnemyExpGold(damageInput.atker, enemyConfig, defer.legendLevel);
            HandleEnemyDrop(defer.legendLevel, enemyConfig, null, defer.legendLevel);
            // onFinishAction runs only when the message panel's callback fires.
            BattleMsgPanel.GetInstance().Open(defer.GetBattlerName() + "被打倒了！", false, () => onFinishAction(), false);
        }
        else
        {
            BattleMsgPanel.GetInstance().Open(defer.GetBattlerName() + "倒下了！", false, () => onFinishAction(), false);
        }
        // True means the knockout was handled and onFinishAction is still waiting on the message.
        return true;
    }
}
