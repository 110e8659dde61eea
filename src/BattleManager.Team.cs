/*
 * Applies a teammate's messages to this battle and lets the host hand turns to teammates.
 * ApplyRoster syncs enemies from the host's list, refreshing them in place or else rebuilding them
 * for a staged entrance, and replaces the sender's party. ApplyMateMessage sends each message kind
 * to turn, end, HP, skill, item, legend or command handling. On the host, AskMate either lets AI
 * act at once or broadcasts "yourTurn" and starts MateIdleTimer. The timer hands the unit to AI
 * when the countdown expires unless a matching "cmd" message is confirmed first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>组队战斗：把队友的消息落到本场上（名单、队友的队伍、动作/伤害/治疗/回合/结束），主机向队友要指令。</summary>
public partial class BattleManager : MonoBehaviour
{
    // 队友出招超时的回合：本回合余下的队友单位都由 AI 出招
    int _remoteTimedOutTurn;
    /// <summary>被拉进来的一方：主机点名本机单位时的回合（指令带着它发回）</summary>
    internal int mateAskedTurn;

    /// <summary>名单：主机的敌人先就地刷新，对不上就照名单重建并逐个入场；对方的队伍站进远端列。</summary>
    internal void ApplyRoster(JObject m)
    {
        // The roster holds one record per enemy separated by '|', each split on '@'; field 0 is
        // the enemy id used for spawning and grouping.
        string ids = (string)m["enemies"];
        if (!string.IsNullOrEmpty(ids) && TeamBattleClient.RemoteSyncMode) // 只认本场主机的敌人名单
        {
            // A failed in-place refresh means the local enemies do not match the list, so all of
            // them are rebuilt from it.
            if (!RefreshMirrorEnemyMeta(ids)) RebuildMirrorEnemies(ids);
            int seq = 0;
            // Renumbers enemies in list order so their BattleUnitId keys ("e0", "e1", ...) follow
            // the host's order.
            foreach (var b in battlers) if (b.battlerTeam == BattlerTeam.Enemy) b.battleSeq = seq++; // 主机的排位
        }
        // Runs whether or not sync mode is on, so every roster replaces the sender's units.
        BuildRemoteParty((JArray)m["party"], (long)m["from"]);
    }

    void RebuildMirrorEnemies(string ids)
    {
        // Stops any running entrance first so its coroutine cannot reveal enemies that are about
        // to be destroyed.
        StopMirrorAppear();
        // ToList takes a copy because the loop removes entries from battlers.
        foreach (var b in battlers.Where(b => b.battlerTeam == BattlerTeam.Enemy).ToList())
        {
            battlers.Remove(b);
            Destroy(b.gameObject);
        }
        var rec = ids.Split('|');
        for (int i = 0; i < rec.Length; i++)
        {
            // The limit of 4 keeps any further '@' inside the fourth field; a record with fewer
            // fields passes null as the last argument.
            var f = rec[i].Split('@', 4);
            var pos = GetRemoteEnemyInitPos(i, rec.Length);
            if (!EnsureRemoteEnemy(f[0], pos.x, pos.y, f.Length > 3 ? f[3] : null)) continue;
            // Relies on EnsureRemoteEnemy having appended the new enemy at the end of battlers.
            var built = battlers[battlers.Count - 1];
            built.gameObject.SetActive(false); // 逐个入场
            // Groups enemies by id for the entrance; records "a|b|a" give group a with units 0 and
            // 2 and group b with unit 1.
            int gi = _mirrorAppearGroupIds.IndexOf(f[0]);
            if (gi < 0)
            {
                _mirrorAppearGroupIds.Add(f[0]);
                _mirrorAppearGroups.Add(new List<Battler>());
                gi = _mirrorAppearGroups.Count - 1;
            }
            _mirrorAppearGroups[gi].Add(built);
        }
        // The second refresh applies stars and max HP to the newly built units.
        RefreshMirrorEnemyMeta(ids); // 星级、血上限照主机
        StartMirrorEnemyAppear();
    }

    void BuildRemoteParty(JArray party, long owner)
    {
        // Removing this owner's previous units first means a repeated roster replaces that party
        // instead of duplicating it.
        foreach (var old in battlers.Where(b => b.remoteOwner == owner).ToList())
        {
            battlers.Remove(old);
            Destroy(old.gameObject);
        }
        var prefab = Resources.Load<GameObject>("Prefab/Battler");
        // With no party or prefab the old units are still gone, so this teammate ends up with no
        // units.
        if (party == null || prefab == null) return;
        // Inserts after the last Player-team battler; for [p0, p1, e0] the mate's units start at
        // index 2, ahead of the enemy.
        int at = battlers.FindLastIndex(b => b.battlerTeam == BattlerTeam.Player) + 1; // 我方在前
        for (int i = 0; i < party.Count; i++)
        {
            var actor = party[i]["actor"].ToObject<ActorStat>();
            var go = Instantiate(prefab, battlerParent.transform);
            go.name = "Remote" + i;
            go.transform.position = GetRemotePlayerInitPos(i, party.Count);
            var b = go.GetComponent<Battler>();
            b.battlerTeam = BattlerTeam.Player;
            b.remoteOwner = owner;
            b.InitForPlayer(actor, (int)party[i]["slot"]);
            // Replaces the tank that InitForPlayer looked up in the local save with the one sent
            // in the message.
            b.tankStat = party[i]["tank"].ToObject<TankStat>();
            go.SetActive(true);
            // A unit at 0 HP is created but not added to battlers; at++ keeps the party order
            // among the living ones.
            if (actor.hp > 0) battlers.Insert(at++, b);
            Debug.Log("[TeamBattle] 队友 " + owner + " 的单位就位：" + b.battlerName + " HP " + actor.hp);
        }
    }

    internal void ApplyMateMessage(string k, JObject m)
    {
        var who = MateUnit((string)m["who"]);
        // "turn" and "end" carry no unit and are handled before the unit check; every other kind
        // is dropped when "who" does not resolve.
        if (k == "turn") turnNum = (int)m["n"];
        else if (k == "end")
        {
            StopMirrorAppear(); // 入场演出的消息框不能顶掉结算的消息链
            OnBattleEnd((bool)m["escape"]);
        }
        else if (who == null) return;
        else if (k == "cmd")
        {
            // 只收主机正在等的那一个、本回合的指令（超时已由 AI 出过的作废）
            if (TeamBattleClient.IsRemoteControlled(who) && (int)m["n"] == turnNum && NextCommandBattler() == who)
                OnCommandConfirmed(who, MateCommand(who, m));
        }
        else if (k == "act") ApplyMateAct(who, (string)m["kind"], (string)m["id"], (int)m["n"]);
        else if (k == "cost")
        {
            // An enemy (null actorStat) or an unknown skill id leaves the use count unchanged.
            var skill = who.actorStat?.skills.Find(s => s.id == (string)m["id"]);
            if (skill != null) skill.useTimesLeft = (int)m["left"];
        }
        else if (k == "heal")
        {
            SetMateHp(who, (int)m["hp"]);
            int applied = (int)m["applied"];
            // A nonzero "applied" shows the amount healed; zero shows the no-damage text.
            Show(applied > 0 ? who.GetBattlerName() + " 恢复了 " + applied + " 点生命！" : who.GetBattlerName() + "没有受到损伤！");
        }
        else if (k == "dmg")
        {
            // A miss only shows the dodge text and leaves HP unchanged.
            if ((bool)m["miss"]) { Show(who.GetBattlerName() + "躲开了攻击！"); return; }
            if ((bool)m["crit"]) Show("间不容发！");
            // HP is taken as sent, not recomputed from the damage.
            SetMateHp(who, (int)m["hp"]);
            // The kill path runs only at 0 HP; the attacker is null when its key does not resolve,
            // and the empty callback continues nothing here.
            if (who.GetHp() <= 0)
                TryApplyDamageOnKill(new DamageInput { defer = who, atker = MateUnit((string)m["atk"]), damage = (int)m["dmg"] }, () => { });
        }
    }

    /// <summary>
    /// Ends a staged enemy entrance: it stops the coroutine, forgets the groups and reveals any
    /// enemies still hidden, so none stays inactive.
    /// </summary>
    void StopMirrorAppear()
    {
        if (_mirrorAppearCo != null) StopCoroutine(_mirrorAppearCo);
        _mirrorAppearCo = null;
        _mirrorAppearGroups.Clear();
        _mirrorAppearGroupIds.Clear();
        ForceShowPendingMirrorEnemies("队友名单/结算");
    }

    Battler MateUnit(string key)
    {
        // A null or empty key gives null; otherwise the first non-null battler whose key matches,
        // or null.
        return string.IsNullOrEmpty(key) ? null : battlers.Find(b => b != null && TeamBattleClient.KeyOf(b) == key);
    }

    void SetMateHp(Battler who, int hp)
    {
        Debug.Log("[TeamBattle] 同步 " + who.GetBattlerName() + " HP " + who.GetHp() + " → " + hp);
        // Actors keep HP on actorStat and enemies on enemyHp; the value is written as sent, with
        // no clamp to the max.
        if (who.actorStat != null) who.actorStat.hp = hp;
        else who.enemyHp = hp;
        // Only player-side units appear in the bottom status bar.
        if (who.battlerTeam == BattlerTeam.Player) BattleMenuPanel.GetInstance().RefreshBottom();
    }

    void Show(string msg)
    {
        // Every mate message clears the box and gets a no-op callback, so it never moves the
        // battle flow forward.
        BattleMsgPanel.GetInstance().Open(msg, true, () => { }, false);
    }

    void ApplyMateAct(Battler who, string kind, string id, int turn)
    {
        if (kind == "yourTurn")
        {
            // 轮到本机的单位：开出招菜单，确认后的指令发回主机
            if (TeamBattleClient.IsRemoteControlled(who)) return;
            // Kept so the command sent back carries the turn the host asked for.
            mateAskedTurn = turn;
            // Close drops the message box's pending callback so the menu takes input at once.
            BattleMsgPanel.GetInstance().Close();
            BattleMenuPanel.GetInstance().Active(who);
        }
        else if (kind == "legend")
        {
            // id carries "level@hp@affix"; "2@300@x" sets legend level 2, HP and max HP 300, and
            // affix x.
            var f = id.Split('@');
            // The old affix buff is removed first so the new one replaces it instead of stacking.
            if (!string.IsNullOrEmpty(who.legendAffixId)) who.RemoveBuff(who.legendAffixId);
            who.legendLevel = int.Parse(f[0]);
            who.enemyHpMax = who.enemyHp = int.Parse(f[1]);
            who.legendAffixId = f[2];
            who.AddBuffWithIntensity(f[2], 1, 1);
            Show("传说级敌人变异了");
        }
        else if (kind == "EscapeFail") Show(string.Format("但{0}被怪物包围了！", who.battlerName));
        else
        {
            // 本机单位的道具由主机用掉：本机这份也扣一个
            var item = kind == "HumanItem" && !TeamBattleClient.IsRemoteControlled(who) ? SaveManager.GetSavePlayer().items.Find(i => i.id == id) : null;
            // Only a local unit's HumanItem uses up a local item; NoConsume skips this, and an
            // item whose count reaches 0 leaves the save.
            if (item != null && !BattleRules.NoConsume && --item.num <= 0) SaveManager.GetSavePlayer().items.Remove(item);
            // Fangyu, Yanhu and Escape get fixed texts; other kinds show a plain attack when id is
            // empty, or else the named item or skill.
            Show(who.GetBattlerName() + (kind == "Fangyu" ? "在防御" : kind == "Yanhu" ? "在掩护" : kind == "Escape" ? "逃跑了..."
                : string.IsNullOrEmpty(id) ? "的攻击！" : "使用了" + StringUtil.GetNameById(id) + "！"));
        }
    }

    /// <summary>队友发来的指令：在他的单位的可用指令里找同一条，道具/防御/掩护/逃跑另建</summary>
    BattleCommand MateCommand(Battler who, JObject m)
    {
        // An unknown type name makes Enum.Parse throw.
        var type = (BattleCommanType)Enum.Parse(typeof(BattleCommanType), (string)m["type"]);
        string id = (string)m["id"];
        // Searches the unit's full attack list (page 0, size 99) for the type, id and hole index
        // the sender picked.
        var command = who.GetBattleCommandPageAtk(0, 99).Item1.Find(c => c.originType == type && c.originId == id && c.holeIndex == (int)m["hole"]);
        // With no matching attack, an item is rebuilt from its item data with count 1, Yanhu and
        // Escape are rebuilt at self range, and anything else becomes Fangyu.
        if (command == null && type == BattleCommanType.HumanItem && DataUtil.TryGetItemData(id, out ItemData data))
            command = BattleCommand.NewForItem(who, type, new ItemInstance { id = id, num = 1 }, data, 0);
        else if (command == null && (type == BattleCommanType.Yanhu || type == BattleCommanType.Escape))
            command = new BattleCommand { user = who, originType = type, originRange = AttackRange.Self };
        else if (command == null)
        {
            if (type != BattleCommanType.Fangyu) Debug.LogWarning("[TeamBattle] 队友的指令对不上（" + type + " " + id + "）→ 防御");
            command = BattleCommand.NewForFangyu(who);
        }
        var keys = m["targets"] as JArray;
        // Target keys that resolve to no battler are dropped; without a "targets" array the
        // command keeps the targets it already had.
        if (keys != null) command.targets = keys.Select(t => MateUnit((string)t)).Where(b => b != null).ToList();
        return command;
    }

    /// <summary>主机：轮到队友的单位 —— 已掉线或本回合已超时由 AI 出招，否则通知队友并读秒</summary>
    void AskMate(Battler next)
    {
        // AI takes over at once, with no message or countdown, when the owner is offline or
        // AutoRestRemotePhase is set.
        if (TeamBattleClient.IsMateOffline(TeamBattleClient.OwnerOf(next)) || AutoRestRemotePhase)
        {
            Debug.Log("[TeamBattle] 队友" + (AutoRestRemotePhase ? "本回合已超时" : "已确认掉线") + " → AI 接管 " + TeamBattleClient.WhoOf(next));
            AutoConfirm(next);
            return;
        }
        // Otherwise the teammate is told it is their unit's turn and the countdown starts; the
        // reply arrives as a "cmd" message.
        TeamBattleClient.BroadcastAct(next, "yourTurn", "", null);
        StartIdleTimer(next);
    }

    /// <summary>等队友出招：确认掉线或读秒到了就由 AI 替他出招</summary>
    IEnumerator MateIdleTimer(Battler battler)
    {
        // Captures the turn so the wait ends on its own once the turn moves on.
        int turn = turnNum;
        float endAt = Time.time + TeamBattleClient.CommandSeconds;
        // The wait also ends without AI once settlement starts, the unit leaves battlers or a
        // command is already in.
        while (turn == turnNum && !_settleStarted && battlers.Contains(battler) && !HasCommand(battler))
        {
            bool offline = TeamBattleClient.IsMateOffline(TeamBattleClient.OwnerOf(battler));
            // Checked every frame; with CommandSeconds 10 and a start at time 5, AI steps in on
            // the first frame at or after 15.
            if (offline || Time.time >= endAt)
            {
                // Only a timeout sets _remoteTimedOutTurn; an offline owner is caught by the
                // offline check on its own.
                if (!offline) _remoteTimedOutTurn = turnNum;
                Debug.Log("[TeamBattle] 队友" + (offline ? "已掉线" : "出招超时") + " → AI 接管 " + TeamBattleClient.WhoOf(battler));
                AutoConfirm(battler);
                yield break;
            }
            yield return null;
        }
    }
}
