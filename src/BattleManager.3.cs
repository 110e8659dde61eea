using System;
using UnityEngine;
using UnityEngine.Events;
using RandUtil;
using System.Collections.Generic;
using HunterNet.WorldBoss;
using System.Linq;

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
    List<Battler> battlers = new List<Battler>();
    List<(Battler, List<BattleCommand>)> commandingBattlers = new List<(Battler, List<BattleCommand>)>();
    bool _settleStarted;
    bool _roundTailPending;
    bool _matePlaybackWaiting;
    bool _replayOnly;
    BattleCommand _executingCommand;

    /// <summary>队友超时：替队友自动出招。</summary>
    bool AutoRestRemotePhase
    {
        get { throw new NotImplementedException(); }
    }

    /// <summary>锁步共享出招窗。</summary>
    bool LockstepWindow
    {
        get { throw new NotImplementedException(); }
    }

    // ── 敌人只数定案（-1 = 未定案）──
    static GameObject _pickDecidedGroup;
    static int _pickDecidedCount = -1;

    // ── 怪逐个出现 ──
    List<List<Battler>> _mirrorAppearGroups = new List<List<Battler>>();
    List<string> _mirrorAppearGroupIds = new List<string>();
    Coroutine _mirrorAppearCo;
    float _mirrorAppearStep;
    const float MirrorAppearCurtainSec = 0.5f;
    const float MirrorAppearMsgSec = 1f;

    // ── 布阵 ──
    Dictionary<string, int> enemyNameDic = new Dictionary<string, int>();
    int playerInitCount;
    const float RemoteUnitGap = 1.2f;
    const float RemoteColumnX = 5f;

    System.Collections.IEnumerator OnFinishOneCommand()
    {
        throw new NotImplementedException();
    }

    System.Collections.IEnumerator HandleBattlerCommandCoroutine()
    {
        throw new NotImplementedException();
    }

    /// <summary>执行 actionObj 上的 I_Action；没有对象或动作时也必须回调 onFinish。</summary>
    void ExecActionOrFinish(GameObject actionObj, BattleCommand command, Action onFinish, string tag)
    {
        throw new NotImplementedException();
    }

    void WaitCommon(float seconds, UnityAction onFinish)
    {
        throw new NotImplementedException();
    }

    System.Collections.IEnumerator WaitCoroutine(float seconds, Action onFinish)
    {
        throw new NotImplementedException();
    }

    void OnBattleEnd(bool isEscape)
    {
        throw new NotImplementedException();
    }

    bool WbAdvanceExtraAction()
    {
        throw new NotImplementedException();
    }

    void CheckDeath(Action onFinish)
    {
        throw new NotImplementedException();
    }

    void onBigTurnEnd(int endingRound, Action onFinish)
    {
        throw new NotImplementedException();
    }

    void CountBattleSides(out int playerCount, out int enemyCount)
    {
        throw new NotImplementedException();
    }

    /// <summary>本场已结算/结束时为 true。</summary>
    bool TrySettleBattle(int playerCount, int enemyCount)
    {
        throw new NotImplementedException();
    }

    bool WaitMatePlaybackBeforeNextRound()
    {
        throw new NotImplementedException();
    }

    void BeginCommandPhase()
    {
        throw new NotImplementedException();
    }

    Battler NextCommandBattler()
    {
        throw new NotImplementedException();
    }

    void AutoConfirm(Battler battler)
    {
        throw new NotImplementedException();
    }

    Battler GetPlayerBattlerThatNoCommand()
    {
        throw new NotImplementedException();
    }

    void StartIdleTimer(Battler battler)
    {
        throw new NotImplementedException();
    }

    bool IsAiTakeover(Battler battler)
    {
        throw new NotImplementedException();
    }

    void OnPlayerOkAllCommand()
    {
        throw new NotImplementedException();
    }

    void OnNewBattleCommand(Battler battler, BattleCommand command)
    {
        throw new NotImplementedException();
    }

    void ExecuteQueuedCommands()
    {
        throw new NotImplementedException();
    }

    void CheckBuffRemove(BuffRemoveType type, Battler battler)
    {
        throw new NotImplementedException();
    }

    void ForceShowPendingMirrorEnemies(string reason)
    {
        throw new NotImplementedException();
    }

    bool BattleScreenInPlace()
    {
        throw new NotImplementedException();
    }

    /// <summary>显示一只还藏着的敌人；原来藏着、现已显示时为 true。</summary>
    bool EnsureMirrorEnemyAppeared(Battler b)
    {
        throw new NotImplementedException();
    }

    Vector3 GetPlayerInitPos(int index)
    {
        throw new NotImplementedException();
    }

    // 下面两个不是协程：调用方丢弃返回值（_ = ...），必须当场做完并最终回调 onFinishAction。
    bool TryEquipmentDevourCombo(DamageInput damageInput, Action onFinishAction)
    {
        throw new NotImplementedException();
    }

    bool TryApplyDamageOnKill(DamageInput damageInput, Action onFinishAction)
    {
        throw new NotImplementedException();
    }
}
