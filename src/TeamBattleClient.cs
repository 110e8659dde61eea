/*
 * Runs two-player team battles through one server relay op and keeps all its state in static
 * fields. Join and the pushed 'formed' message form the team. The host then broadcasts the pick,
 * roster, actions, costs, damage, heals, turns and the end, while the joined side applies them and
 * sends 'cmd' messages back for its own units. OnMessage routes each message by its 'k' field and
 * ignores anything that did not come from the current mate. The battle hooks run as OnBattleStart,
 * OnBattleReady, then OnBattleEnd or OnReturnToMap; a roster that arrives before OnBattleReady is
 * held and applied there.
 */
using System.Collections.Generic;
using System.Linq;
using HunterNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>组队战斗：经服务器的中继（op 90）与队友互发消息。
/// 开战的一方是本场主机：定只数、跑战斗，把动作/伤害/治疗/回合广播给队友，轮到队友的单位时发 yourTurn；
/// 另一方（RemoteSyncMode）照着主机的名单建战场、应用这些消息，轮到自己的单位时出招并把指令发回主机。
/// 没组队时广播什么都不做，所有单位都归本机。</summary>
internal static class TeamBattleClient
{
    /// <summary>
    /// The same op number the relay handler registers on; every message here goes through it.
    /// </summary>
    internal const int RelayOp = 90;
    /// <summary>中继的回复：队友不在线</summary>
    internal const int MateOfflineCode = 410;
    /// <summary>队友单位的出招读秒（秒），超时由 AI 替他出招</summary>
    internal static float CommandSeconds = 30f;

    /// <summary>组队战斗中大地图移动被锁住</summary>
    internal static bool WorldMoveLocked;
    /// <summary>同屏队友的账号，0 = 没有</summary>
    internal static long RemoteMateId;
    /// <summary>本场战斗由队友同步驱动</summary>
    internal static bool RemoteSyncMode;
    /// <summary>已与队友成队；没组队时广播什么都不做，所有单位都归本机</summary>
    internal static bool InTeam;

    /// <summary>
    /// The account requested in Join; a 'formed' push is accepted only from this account.
    /// </summary>
    static long askedMate;
    /// <summary>
    /// Set when the relay answers 410. It is cleared by any successful send or any message from the
    /// mate.
    /// </summary>
    static bool mateOffline;
    /// <summary>
    /// The BattleManager given to OnBattleReady. Mate messages are applied only to this instance,
    /// so messages for a battle that is not ready yet are not applied to it.
    /// </summary>
    static BattleManager readyBattle;
    /// <summary>
    /// A roster that arrived before this side's battle was ready; OnBattleReady applies it and then
    /// clears it.
    /// </summary>
    static JObject pendingRoster;
    /// <summary>
    /// Holds at most one action that is waiting for its targets. Any Send, or a new deferred
    /// action, broadcasts it first.
    /// </summary>
    static (Battler who, string kind, string id, int times, int hole, string obj, BattleCommand command)? deferredAct;

    /// <summary>本机是本场的主机（组队且不是被队友拉进来的）</summary>
    static bool Driving => InTeam && !RemoteSyncMode;

    /// <summary>申请与 mateId 组队（登录后调用）；双方都申请了才成队。</summary>
    internal static void Join(long mateId)
    {
        // Clearing first drops any earlier team and any leftover battle state before the new
        // request goes out.
        Leave();
        askedMate = mateId;
        var client = NetManager.Instance.Client;
        // Pushes from the relay go to OnMessage; this replaces any previous push handler on the
        // client.
        client.OnPush = OnMessage;
        client.SendTracked(RelayOp, JsonConvert.SerializeObject(new { k = "join", mate = mateId }), reply =>
        {
            if (reply.code != 0) Debug.LogWarning("[TeamBattle] 组队申请失败：" + reply.data);
            else if ((bool)JObject.Parse(reply.data)["formed"]) Formed(mateId);
        });
    }

    /// <summary>离队：回到单人的回答</summary>
    internal static void Leave()
    {
        InTeam = RemoteSyncMode = WorldMoveLocked = mateOffline = false;
        RemoteMateId = askedMate = 0;
        readyBattle = null;
        pendingRoster = null;
        deferredAct = null;
    }

    static void Formed(long mateId)
    {
        InTeam = true;
        RemoteMateId = mateId;
        Debug.Log("[TeamBattle] 已与 " + mateId + " 成队");
    }

    static void Send(object msg)
    {
        // Nothing is sent outside a team or before the network manager exists. Otherwise a pending
        // deferred action goes out first, so the mate receives it ahead of this message.
        if (!InTeam || NetManager.Instance == null) return;
        FlushDeferredAct();
        NetManager.Instance.Client.SendTracked(RelayOp, JsonConvert.SerializeObject(msg), reply =>
        {
            // 中继说队友的连接已断 ⇒ 确认掉线；之后再送到了就算回来了
            if (reply.code == MateOfflineCode && !mateOffline) Debug.Log("[TeamBattle] 队友 " + RemoteMateId + " 已确认掉线");
            if (reply.code == MateOfflineCode) mateOffline = true;
            else if (reply.code == 0) mateOffline = false;
        });
    }

    /// <summary>两端一致的单位键：我方 = 账号 + "p" + 上场位，敌方 = "e" + 到达序</summary>
    internal static string KeyOf(Battler b)
    {
        // Example: a player unit of account 42 gets "42" followed by its BattleUnitId key. Enemy
        // keys carry no account, so they match across both sides only if each side adds enemies in
        // the same order.
        return b.battlerTeam == BattlerTeam.Player ? OwnerOf(b) + BattleUnitId.KeyOf(b) : BattleUnitId.KeyOf(b);
    }

    internal static void BroadcastAct(Battler who, string kind, string id, List<Battler> targets, int originTimes = 0, int holeIndex = 0, string actionObj = "")
    {
        if (!Driving) return;
        // The turn number falls back to 0 when no battle manager exists. A null target list is
        // sent as null.
        Send(new { k = "act", n = BattleManager.GetInstance()?.turnNum ?? 0, who = KeyOf(who), kind, id, targets = targets?.Select(KeyOf), times = originTimes, hole = holeIndex, obj = actionObj });
    }

    /// <summary>目标还没挑定的动作：等挑完（下一条消息发出之前）再带着目标广播</summary>
    internal static void BeginDeferredPlayerAct(Battler who, string kind, string id, int originTimes, int holeIndex, string actionObj, BattleCommand command)
    {
        if (!Driving) return;
        // A still-pending action is broadcast before it is replaced, so none is lost.
        FlushDeferredAct();
        deferredAct = (who, kind, id, originTimes, holeIndex, actionObj, command);
    }

    static void FlushDeferredAct()
    {
        if (deferredAct == null) return;
        var d = deferredAct.Value;
        // Clearing before broadcasting stops the loop: BroadcastAct calls Send, which flushes
        // again, and it would otherwise resend the same action.
        deferredAct = null;
        // Targets are read from the command now, after the player has finished choosing them.
        BroadcastAct(d.who, d.kind, d.id, d.command.targets, d.times, d.hole, d.obj);
    }

    internal static void BroadcastCost(Battler who, string kind, string id, int left)
    {
        if (!Driving) return;
        Send(new { k = "cost", who = KeyOf(who), kind, id, left });
    }

    internal static void BroadcastTurnStart(int turnNum)
    {
        if (!Driving) return;
        Send(new { k = "turn", n = turnNum });
    }

    internal static void BroadcastDamage(Battler defer, Battler atker, int damage, int hpAfter, bool isMiss, bool isCrit = false, bool isSuperCritical = false)
    {
        if (!Driving) return;
        // A missing attacker is sent as an empty key, and both kinds of critical hit collapse into
        // one flag.
        Send(new { k = "dmg", who = KeyOf(defer), atk = atker != null ? KeyOf(atker) : "", dmg = damage, hp = hpAfter, miss = isMiss, crit = isCrit || isSuperCritical });
    }

    internal static void BroadcastHeal(Battler target, int hpAfter, int applied)
    {
        if (!Driving) return;
        Send(new { k = "heal", who = KeyOf(target), hp = hpAfter, applied });
    }

    /// <summary>本场由队友主机驱动：本机的大回合入口让给主机（等它的 yourTurn）</summary>
    internal static bool ConsumeAbortAtTurn()
    {
        // This only reads state; it stays true for as long as this side is in remote sync mode.
        return InTeam && RemoteSyncMode;
    }

    internal static bool IsRemoteControlled(Battler battler)
    {
        // Compares the unit's owner, from OwnerOf, with this session's account; outside a team no
        // unit is remote.
        return InTeam && battler != null && OwnerOf(battler) != NetSession.AccountId;
    }

    /// <summary>队友的连接已由中继确认断开</summary>
    internal static bool IsMateOffline(long owner)
    {
        return InTeam && owner == RemoteMateId && mateOffline;
    }

    /// <summary>单位所属账号：队友的单位归队友；被拉进来的一方，敌人归主机</summary>
    internal static long OwnerOf(Battler battler)
    {
        if (!InTeam || battler == null) return NetSession.AccountId;
        // An explicit remoteOwner on the battler wins. Otherwise, on the joined side an enemy
        // returns RemoteMateId, and on the host every unit returns the local account.
        if (battler.remoteOwner != 0) return battler.remoteOwner;
        return battler.battlerTeam == BattlerTeam.Enemy && RemoteSyncMode ? RemoteMateId : NetSession.AccountId;
    }

    /// <summary>日志/伤害统计用的单位名</summary>
    internal static string WhoOf(Battler battler)
    {
        return battler == null ? "" : battler.battlerName;
    }

    // ── 战斗的几个时点（BattleManager 调用）──

    /// <summary>开战（敌人建好之前）：主机把敌群与定案只数发给队友</summary>
    internal static void OnBattleStart()
    {
        if (!InTeam) return;
        // Movement is locked on both sides; only the host goes on to send the pick.
        WorldMoveLocked = true;
        if (RemoteSyncMode) return;
        // The decided count lets the mate force the same number of enemies in its own battle.
        Send(new { k = "pick", group = BattleParam.enemyGroupPrefab != null ? BattleParam.enemyGroupPrefab.name : "", count = BattleManager.PeekDecidedEnemyPickCount() });
    }

    /// <summary>双方就位：发本机的队伍（主机还带敌人名单），再应用先到的队友名单</summary>
    internal static void OnBattleReady(BattleManager bm)
    {
        if (!InTeam) return;
        readyBattle = bm;
        // Only the host sends enemy ids; the joined side sends an empty string and takes its
        // enemies from the host's roster.
        string ids = RemoteSyncMode ? "" : bm.BuildEnemiesInfo().ids;
        // Only locally owned player units are sent, so each side contributes its own party.
        var party = bm.battlers.Where(b => b.battlerTeam == BattlerTeam.Player && !IsRemoteControlled(b))
            .Select(b => new { slot = b.slotIndex, actor = b.actorStat, tank = b.tankStat });
        Send(new { k = "roster", enemies = ids, party });
        // A roster that arrived earlier is applied now; later rosters go straight to ApplyRoster
        // in OnMessage.
        if (pendingRoster != null) bm.ApplyRoster(pendingRoster);
        pendingRoster = null;
    }

    /// <summary>主机结算：队友照同一结果收场</summary>
    internal static void OnBattleEnd(bool isEscape)
    {
        if (Driving) Send(new { k = "end", escape = isEscape });
    }

    /// <summary>回到大地图：告诉队友（挂机据此等队友），解开移动锁</summary>
    internal static void OnReturnToMap()
    {
        if (!InTeam) return;
        Send(new { k = "back" });
        // The team stays formed; only the per-battle sync state is dropped.
        RemoteSyncMode = WorldMoveLocked = false;
        readyBattle = null;
        pendingRoster = null;
    }

    /// <summary>被拉进来的一方确认了自己单位的指令：发回主机执行（true = 已转交）</summary>
    internal static bool RelayCommand(Battler battler, BattleCommand command)
    {
        // Only the joined side relays; false leaves the command with the caller.
        if (!InTeam || !RemoteSyncMode) return false;
        // n carries the battle manager's mateAskedTurn, and the targets are sent as unit keys.
        Send(new { k = "cmd", who = KeyOf(battler), n = BattleManager.GetInstance().mateAskedTurn, type = command.originType.ToString(),
            id = command.originId, hole = command.holeIndex, targets = command.targets?.Select(KeyOf) });
        return true;
    }

    static void OnMessage(string data)
    {
        var m = JObject.Parse(data);
        string k = (string)m["k"];
        long from = (long?)m["from"] ?? 0;
        if (k == "formed")
        {
            // Accepted only from the account asked for in Join, which completes the team for the
            // side that joined first.
            if (from == askedMate) Formed(from);
            return;
        }
        // Outside a team, or from any other account, the message is ignored.
        if (!InTeam || from != RemoteMateId) return;
        // Any message from the mate shows that it is reachable again.
        mateOffline = false;
        var bm = BattleManager.GetInstance();
        // Routing by kind: 'back' records the mate's return time, 'pick' starts the same battle
        // here, and a roster waits in pendingRoster until this side is ready. The other kinds
        // reach the ready battle only when a 'cmd' arrives at the host or a non-'cmd' arrives at
        // the joined side.
        if (k == "back") SameScreenAgent.NoteReturned(from, Time.realtimeSinceStartup);
        else if (k == "pick") StartMateBattle((string)m["group"], (int)m["count"]);
        else if (k == "roster" && (bm == null || bm != readyBattle)) pendingRoster = m;
        else if (k == "roster") bm.ApplyRoster(m);
        else if (bm != null && bm == readyBattle && (k == "cmd") != RemoteSyncMode) bm.ApplyMateMessage(k, m); // 主机只收指令，被拉进来的一方收其余
    }

    /// <summary>主机开战：照它的敌群与只数进同一场战斗</summary>
    static void StartMateBattle(string groupName, int count)
    {
        var group = Resources.Load<GameObject>("Prefab/EnemyGroup/" + groupName);
        // Refuses when the group prefab is missing or a battle scene is already loaded, and leaves
        // RemoteSyncMode unchanged.
        if (group == null || SceneManager.GetSceneByName(SceneID.Battle).isLoaded)
        {
            Debug.LogWarning("[TeamBattle] 进不了队友的战斗：" + (group == null ? "没有敌群 " + groupName : "本机已在战斗中"));
            return;
        }
        // A positive count forces that many enemies; otherwise the whole group is used.
        if (count > 0) BattleManager.ForceEnemyPickForNextBattle(count);
        else BattleManager.ForceAllEnemiesForNextBattle();
        // Set before loading, so this battle's hooks treat this side as the joined one.
        RemoteSyncMode = WorldMoveLocked = true;
        BattleParam.enemyGroupPrefab = BattleParam.encounterEnemyGroup = group;
        // Clears the boss, escape-ban and solo story actor settings for this battle.
        BattleParam.isBoss = BattleParam.banEscape = false;
        BattleParam.storySoloActorId = null;
        BattleResult.MarkStart(BattleRules.Tag);
        // Additive loading keeps the current map scene loaded underneath.
        SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
    }
}
