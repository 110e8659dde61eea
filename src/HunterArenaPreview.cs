/*
 * Static state for one local arena match. StartMatch builds the opponent team, sets the rule
 * flags, resets the event log, hit lists and shenbao history, installs a fallback damage-float
 * handler if none is set, loads the battle scene additively and starts Watch on the BattleManager.
 * During play, RecordHit and CheckDamageNumber log hits and shown numbers. OnRoundEnd appends an
 * inventory event and passes that round's slice of the log to shenbaoHistory. End reports the
 * score, checks hits against numbers when its own handler was installed, clears the flags, rolls
 * back a friendly match and asks the manager to leave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HunterNet;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>本地竞技场（对战预演）：我方队伍对 BattleRules.PvpOppTeamJson 的对手队伍。</summary>
internal static class HunterArenaPreview
{
    /// <summary>正在竞技场对战中</summary>
    internal static bool InMatch;
    /// <summary>联网对战</summary>
    internal static bool InOnlineMatch;
    /// <summary>由引擎探针驱动（不开指令菜单）</summary>
    internal static bool UsesEngineProbe;
    /// <summary>自动化检查：双方指令自动排好</summary>
    internal static bool AutomateCommandsForCheck;
    /// <summary>true = 不存档</summary>
    internal static bool SkipSave;

    const string ShenbaoId = "shenbao";
    static readonly ArenaShenbaoHistory shenbaoHistory = new ArenaShenbaoHistory();
    /// <summary>
    /// One cached delegate, so End can tell by equality whether Handler is still the one this class
    /// installed.
    /// </summary>
    static readonly Action<string, string> floatHandler = ShowDamageFloat;
    // 本场的命中（RecordHit）和飘出来的数字（CheckDamageNumber），收场时对账；项为 "单位键:伤害"
    static readonly List<string> hits = new List<string>();
    static readonly List<string> numbers = new List<string>();
    /// <summary>
    /// matchId becomes "arena1", "arena2" and so on; turnEventStart is the log index where the
    /// current round's events begin.
    /// </summary>
    static string matchId;
    static string startingRoster;
    static int matchCount;
    static int turnEventStart;
    static GameObject numberTemplate;

    /// <summary>
    /// 开一场对战（竞技场菜单选好对手后调用）：对手队伍取自 BattleRules.PvpOppTeamJson，对手有人才算到场（PvpOppReady）。
    /// 不掉落、不存档；热更层没加载时伤害数字由本预演用 ArenaDamageFloat 显示。
    /// </summary>
    internal static void StartMatch()
    {
        GameObject team = ArenaOpponentTeam.Build(BattleRules.PvpOppTeamJson);
        // The opponent counts as present only if the built team has at least one child.
        BattleRules.PvpOppReady = team.transform.childCount > 0;
        BattleRules.NoDrop = true;
        InMatch = true;
        SkipSave = true;
        matchId = "arena" + ++matchCount;
        // For example, two shenbao stacks of 3 and 2 give {"arenaInventory":{"shenbao":5}}.
        startingRoster = "{\"arenaInventory\":" + InventoryJson() + "}";
        shenbaoHistory.Reset(matchId, startingRoster);
        BattleEventLog.Clear();
        turnEventStart = 0;
        hits.Clear();
        numbers.Clear();
        // A handler that is already set is left alone, and End then skips the hit check.
        if (HotfixBridge.Handler == null) HotfixBridge.Handler = floatHandler;
        // 复播的命中只闪一下受击，不扣血
        BattleFloatEvent.ReplayImpact = target => BattleManager.GetInstance()?.TakeDamageAnim(target.GetHp(), target);
        BattleParam.enemyGroupPrefab = team;
        BattleParam.encounterEnemyGroup = null;
        BattleParam.locId = "arena";
        BattleParam.isBoss = false;
        BattleParam.storySoloActorId = null;
        SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
        UnityEngine.Object.Destroy(team);
        BattleManager manager = BattleManager.GetInstance();
        manager.StartCoroutine(Watch(manager));
    }

    /// <summary>双方就位后把雷暴战车贴好；开着引擎探针时，每回合的出招窗由探针确认（这里顶替不在的探针）。</summary>
    static IEnumerator Watch(BattleManager manager)
    {
        // Waits until the battle has populated its battlers, then aligns the thunder tanks once.
        yield return new WaitUntil(() => manager.battlers.Count > 0);
        manager.AlignArenaThunderTanks();
        // probed holds the last confirmed turn, so each rise in turnNum triggers one confirmation.
        // A jump from 1 to 3 confirms once, and if UsesEngineProbe is off at the start the loop
        // never runs.
        int probed = 0;
        while (UsesEngineProbe && InMatch)
        {
            if (manager.turnNum > probed)
            {
                probed = manager.turnNum;
                manager.ConfirmArenaProbeRound();
            }
            yield return null;
        }
    }

    /// <summary>编辑器的资源库在这里没有：飘字模板是一个以路径命名的空白占位（带 TextMeshProUGUI，收着不显示）。</summary>
    internal static T LoadEditorAsset<T>(string path) where T : UnityEngine.Object
    {
        // The template is made once and reused, so it keeps the first path as its name. The
        // as-cast gives null for any T other than GameObject.
        if (numberTemplate == null)
        {
            numberTemplate = new GameObject(path, typeof(RectTransform), typeof(TextMeshProUGUI));
            numberTemplate.SetActive(false);
        }
        return numberTemplate as T;
    }

    /// <summary>热更层没加载时顶替它接 damageFloat：按事件里的位置找到单位飘字；别的事件照旧当作热更层没加载。</summary>
    static void ShowDamageFloat(string kind, string json)
    {
        BattleManager manager = BattleManager.GetInstance();
        // Any other event kind, or no match in progress, or no manager, throws.
        if (kind != "damageFloat" || !InMatch || manager == null) throw new InvalidOperationException("热更层未加载：" + kind);
        JObject e = JObject.Parse(json);
        Vector3 at = new Vector3((float)e["x"], (float)e["y"], (float)e["z"]);
        // Adds the same model offset the float position used, so tank riders are found too. If
        // nothing lies within 0.01, no number is shown.
        Battler target = manager.battlers.Find(b => Vector3.Distance(b.transform.position + DiamondTankPresentation.BattleModelOffset(b), at) < 0.01f);
        if (target != null)
            ArenaDamageFloat.Show(target, (int)e["dmg"], (int)e["kind"], (bool)e["crit"], (bool)e["superCritical"], (float)e["size"]);
    }

    /// <summary>报出飘出来的数字，记下来收场时和命中对账（MISS 不计）。</summary>
    internal static void CheckDamageNumber(Battler target, int amount, TextMeshProUGUI text)
    {
        Debug.Log("[Arena] 伤害数字 " + target.GetBattlerName() + " " + text.text);
        // Amounts of 0 or below are not logged. An entry looks like "key:120".
        if (amount > 0) numbers.Add(BattleUnitId.KeyOf(target) + ":" + amount);
    }

    internal static void RecordHit(Battler defer, int damage)
    {
        hits.Add(BattleUnitId.KeyOf(defer) + ":" + damage);
    }

    /// <summary>本场里这名我方角色对自己用过几次神暴；null = 记录对不上，不知道</summary>
    internal static int? ShenbaoUses(Battler battler)
    {
        return shenbaoHistory.Uses(BattleUnitId.KeyOf(battler));
    }

    /// <summary>回合末：记下我方神暴的余数，把本回合的事件（动作 + 余数）交给神暴记录。</summary>
    internal static void OnRoundEnd(int turn)
    {
        // hpAfter -1 and the "arena-inventory" note mark a bookkeeping event that carries the
        // current inventory JSON. It is added before the snapshot so it falls inside this round's
        // slice.
        BattleEventLog.Add(new BattleEvent { kind = BattleEventKind.Buff, turn = turn, hpAfter = -1, note = "arena-inventory", actionId = InventoryJson() });
        List<BattleEvent> events = BattleEventLog.Snapshot();
        // For example, with turnEventStart 10 and 6 new events, events 10 to 15 are passed on and
        // the next round starts at 16.
        shenbaoHistory.Record(matchId, startingRoster, turn, events.Skip(turnEventStart).ToArray());
        turnEventStart = events.Count;
    }

    static string InventoryJson()
    {
        // Sums num over every stack with the shenbao id; with none held, the result is
        // {"shenbao":0}.
        return "{\"" + ShenbaoId + "\":" + SaveManager.GetSavePlayer().items.Where(i => i.id == ShenbaoId).Sum(i => i.num) + "}";
    }

    /// <summary>按比分（双方还站着的人数）结束对战：报结果，撤掉竞技场的设置，退出战斗场景。</summary>
    internal static void End(BattleManager manager, int playerScore, int enemyScore)
    {
        // 2:1 is a win, 1:2 a loss and 1:1 a draw.
        string result = playerScore > enemyScore ? "胜利" : playerScore < enemyScore ? "失败" : "平局";
        Debug.Log("[Arena] 对战结束 " + playerScore + ":" + enemyScore + " " + result);
        if (HotfixBridge.Handler == floatHandler)
        {
            HotfixBridge.Handler = null;
            // Sorts both lists before comparing, so order does not matter, but every "key:amount"
            // entry must appear the same number of times in each.
            if (BattleTuning.ShowDamageFloat && !hits.OrderBy(h => h).SequenceEqual(numbers.OrderBy(n => n)))
                Debug.LogWarning("[Arena] 伤害数字与命中对不上：命中 " + hits.Count + " 次，数字 " + numbers.Count + " 个");
        }
        BattleFloatEvent.ReplayImpact = null;
        InMatch = false;
        SkipSave = false;
        BattleRules.NoDrop = false;
        if (BattleRules.Friendly) BattleFriendlySnapshot.Restore();   // 友好对战：和 ReturnToMap 一样先回滚
        BattleRules.ClearFriendly();
        manager.EndArena("对战结束 " + playerScore + ":" + enemyScore + "，" + result + "！");
    }

    internal static void OpenOnlineFirstRound(BattleManager manager)
    {
        throw new NotImplementedException();
    }

    /// <summary>为 command 选目标；可同步或稍后回调 onResolved，不能不回调。这里当场回调：单体打对面血最少的</summary>
    internal static void ResolveTargets(BattleManager manager, BattleCommand command, Action<List<Battler>> onResolved, Action onCancel)
    {
        // A self-range command always targets only its user.
        if (command.originRange == AttackRange.Self)
        {
            onResolved(new List<Battler> { command.user });
            return;
        }
        // Foes are the living members of the team opposite the user.
        List<Battler> foes = manager.GetAliveBattlers(command.user.battlerTeam == BattlerTeam.Player ? BattlerTeam.Enemy : BattlerTeam.Player);
        // A single-target command facing several foes takes the lowest-HP one, and OrderBy keeps
        // list order on ties. Other ranges, or only one foe, pass the list through, and it may be
        // empty.
        if (command.originRange == AttackRange.Single && foes.Count > 1)
            foes = new List<Battler> { foes.OrderBy(b => b.GetHp()).First() };
        onResolved(foes);
    }
}
