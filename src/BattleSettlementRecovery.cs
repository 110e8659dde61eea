/*
 * Resends battle-drop settlements (ServerBattleDropClient.SettleOp) and op 78 boss settlements
 * that the server has not confirmed, across reconnects and restarts. TrackDrop and TrackBoss
 * record each request in the journal for the current account and zone. Current opens that journal,
 * and after a disk failure it holds the journal in memory and retries the disk every five seconds.
 * Confirmed drop replies go to ApplyConfirmed, which grants missing items, marks the battle
 * settled, checkpoints and completes the intent, or rolls the save back if anything throws. Update
 * resends one pending intent at a time in turn, with an eight-second timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HunterNet;
using HunterNet.WorldBoss;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>跨断连、重启未确认的战斗掉落/Boss 战斗结算。</summary>
public sealed class BattleSettlementRecovery : MonoBehaviour
{
    /// <summary>
    /// Factory for the journal, open to replacement; by default it opens the file journal.
    /// </summary>
    internal static Func<long, int, BattleSettlementJournal> OpenJournal =
        (owner,zone) => BattleSettlementJournal.Open(owner,zone);
    /// <summary>
    /// Event-stat key prefix, followed by an item instanceId, meaning this save has received that
    /// dropped item.
    /// </summary>
    private const string Marker = "battle_drop_received_";
    /// <summary>
    /// Prefix followed by a battle id, meaning all of that battle's drops were applied to this
    /// save.
    /// </summary>
    private const string BattleMarker = "battle_settlement_received_";
    private static BattleSettlementJournal journal;
    /// <summary>
    /// True while the journal lives only in memory after a failed disk write; retryJournalAt is the
    /// realtime of the next attempt to merge it back to disk.
    /// </summary>
    private static bool journalInMemory;
    private static float retryJournalAt;
    /// <summary>
    /// Id of the request in flight, 0 when none; generation discards callbacks of timed-out
    /// requests, cursor chooses the next intent, and next and deadline are realtime marks for the
    /// next send and the timeout.
    /// </summary>
    private long ticket;
    private int generation;
    private int cursor;
    private float next;
    private float deadline;

    private static BattleSettlementJournal Current()
    {
        // 结算记录按区服与账号分开；存档归属未确认时不读写，
        // 避免账号切换时把上一账号的待结算记录发给新账号。
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() ||
            SaveManager.OnlineAccountId != NetSession.AccountId ||
            NetSession.ServerId <= 0)
            throw new InvalidOperationException("战斗结算存档归属尚未确认");
        // A journal for another account or zone is replaced by opening the right one, which drops
        // any in-memory journal of the old pair.
        if (journal == null || journal.State.account != NetSession.AccountId ||
            journal.State.zone != NetSession.ServerId)
        {
            journal = OpenJournal(NetSession.AccountId,NetSession.ServerId);
            journalInMemory = false;
        }
        else if (journalInMemory && Time.realtimeSinceStartup >= retryJournalAt)
        {
            retryJournalAt = Time.realtimeSinceStartup + 5;
            try
            {
                // Reopens from disk and copies over intents it lacks; only if that works does the
                // disk journal take over, otherwise the retry comes five seconds later.
                var durable = OpenJournal(NetSession.AccountId,NetSession.ServerId);
                foreach (var pending in journal.State.pending)
                    if (!durable.State.pending.Any(x => x.op==pending.op && x.id==pending.id))
                        durable.TrackJson(pending.op,pending.id,pending.json);
                journal = durable;
                journalInMemory = false;
            }
            catch (Exception ex) when (ex is IOException ||
                ex is UnauthorizedAccessException)
            {
                // 仍只保留在内存；掉落已发给服务端，不能回退容器。
            }
        }
        return journal;
    }

    // 同账号挂着本地/服务器两套 Saves 时，不能因为账号号相同而换记录。
    internal static void TrackDrop(BattleClientSettleReq request)
    {
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() ||
            SaveManager.OnlineAccountId != NetSession.AccountId ||
            NetSession.ServerId <= 0)
            throw new InvalidOperationException("战斗结算存档归属尚未确认");
        // A repeat for the same battleId with an identical request returns the stored intent
        // without writing.
        try { Current().Track(ServerBattleDropClient.SettleOp,request.battleId,request); }
        // 磁盘不可写时保留进程内记录并定时重试；不能为了保留记录回退容器。
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            // The in-memory journal keeps earlier intents only when they belong to this account
            // and zone; its save action does nothing, so nothing reaches disk until Current's
            // retry.
            var pending=journal?.State;
            if(pending==null||pending.account!=NetSession.AccountId||
                pending.zone!=NetSession.ServerId)
                pending=null;
            journal=new BattleSettlementJournal(NetSession.AccountId,
                NetSession.ServerId,pending,_=>{});
            journal.Track(ServerBattleDropClient.SettleOp,request.battleId,request);
            journalInMemory=true;
            retryJournalAt=Time.realtimeSinceStartup + 5;
            Debug.LogWarning("[BattleSettlement] 本地记录暂时不可写，装备结算继续通过服务器处理："
                + ex.Message);
        }
    }

    internal static void ConfirmDeliveredDrop(BattleClientSettleResult result)
    {
        var j=Current();
        var pending=j.State.pending.FirstOrDefault(x => x.op == ServerBattleDropClient.SettleOp && x.id == result.battleId);
        if (pending == null) return;
        // An empty drop list completes the intent at once; a null list keeps it pending.
        if (result.drops != null && result.drops.Length == 0) { j.Complete(pending); return; }
        SavePlayer save = SaveManager.GetSavePlayer();
        // A drop counts as seen if its marker is set or its instanceId is in any container; with 2
        // of 3 drops seen this returns and keeps the intent.
        if (result.drops == null || result.drops.Any(x => x == null ||
            save.GetEventStat(Marker + x.instanceId) <= 0 &&
            !Inventory(save).Any(i=>i != null && i.instanceId == x.instanceId)))
        {
            // 本机未见证全部掉落时不能确认；保留记录，由 Update 定时向服务端重发。
            return;
        }
        // The checkpoint saves the save through WorldBossReceiptCheckpoint after the markers are
        // set.
        ApplyConfirmed(j,pending,save,result,()=>WorldBossReceiptCheckpoint.Save(save));
    }

    internal static object TrackBoss(string id, int rounds, WbAccountDamage[] damage)
    {
        // The attempt id comes from the session id, so every retry of session "s1" carries
        // "end-s1".
        var request = new { sessionId=id, roundsExecuted=rounds,
            accountDamage=damage, clientAttemptId="end-" + id, settlementVersion=1 };
        // Offline, the request is returned without being recorded; online, a different payload for
        // the same id throws from TrackJson.
        if (SaveManager.OnlineMode) Current().Track(78,id,request);
        return request;
    }

    internal static void ConfirmBoss(string id)
    {
        if (!SaveManager.OnlineMode) return;
        var j=Current();
        var p=j.State.pending.FirstOrDefault(x => x.op==78 && x.id==id);
        if (p != null) j.Complete(p);
    }

    internal static void MarkReceived(ItemInstance item)
    {
        // Writes a marker only when the loaded journal belongs to this account and zone and holds
        // a drop settlement, and only for items with both instanceId and dropToken.
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() ||
            SaveManager.OnlineAccountId != NetSession.AccountId ||
            item == null || string.IsNullOrEmpty(item.instanceId) ||
            string.IsNullOrEmpty(item.dropToken) || journal == null ||
            journal.State.account != NetSession.AccountId ||
            journal.State.zone != NetSession.ServerId ||
            !journal.State.pending.Any(x=>x.op==ServerBattleDropClient.SettleOp))
            return;
        // 先落本地标记；之后可识别该物品已入包，不会再被当成缺失重复发放。
        SaveManager.GetSavePlayer().UpdateEventStat(Marker + item.instanceId, 1);
    }

    private static System.Collections.Generic.IEnumerable<ItemInstance> Inventory(SavePlayer save)
    {
        // Walks bag, warehouse, each actor's equipped slots and each tank's holes, items and
        // ammos, skipping null containers; the items it yields may be null.
        foreach (var item in save.items ?? new List<ItemInstance>()) yield return item;
        foreach (var item in save.warehouseList ?? new List<ItemInstance>()) yield return item;
        foreach (var actor in save.actors ?? new List<ActorStat>())
            foreach (var item in actor?.equiped ?? new ItemInstance[0]) yield return item;
        foreach (var tank in save.tanks ?? new List<TankStat>())
        {
            foreach (var item in tank?.holes ?? new ItemInstance[0]) yield return item;
            foreach (var item in tank?.items ?? new List<ItemInstance>()) yield return item;
            foreach (var item in tank?.ammos ?? new List<ItemInstance>()) yield return item;
        }
    }

    internal static void ApplyConfirmed(BattleSettlementJournal j,BattleSettlementIntent pending,
        SavePlayer save, BattleClientSettleResult result,System.Action checkpoint)
    {
        // Stops if the online state, account, zone or save object changed since the journal was
        // loaded.
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() ||
            SaveManager.OnlineAccountId != j.State.account ||
            NetSession.AccountId != j.State.account ||
            NetSession.ServerId != j.State.zone ||
            !ReferenceEquals(SaveManager.GetSavePlayer(),save))
            throw new InvalidOperationException("掉落回执存档归属已变化");
        // Rejects a receipt with a mismatched battleId, null drops, a drop without instanceId or
        // dropToken, num of 0 or less, an unknown itemId, or a repeated instanceId.
        if (result == null || result.battleId != pending.id || result.drops == null ||
            result.drops.Any(x => x==null||string.IsNullOrEmpty(x.instanceId)||
                string.IsNullOrEmpty(x.dropToken)||x.num<=0||
                !DataUtil.itemDataDic.TryGetValue(x.itemId,out var itemData)||itemData==null)||
            result.drops.Select(x=>x.instanceId).Distinct().Count()!=result.drops.Length)
            throw new InvalidDataException("掉落回执不完整，保留原记录待确认");
        // The battle was already applied to this save, so only the intent is completed.
        if (save.GetEventStat(BattleMarker + pending.id) > 0) { j.Complete(pending); return; }
        // 回滚也恢复重复容器里的同一个物品对象；使用容器并集避免第二次赋值覆盖首份。
        var oldItems=save.items.ToList();
        var oldWarehouse=save.warehouseList.ToList();
        // Records each distinct item's num so rollback restores counts on items already present;
        // an item in both lists is recorded once.
        var snapshot=oldItems.Concat(oldWarehouse).Where(x=>x!=null)
            .Distinct().ToDictionary(x=>x,x=>x.num);
        // Event stats and both tujian lists are copied as well, so rollback also undoes any
        // markers and codex entries added during granting.
        var oldMarkers=new Dictionary<string,int>(save.eventDic);
        var oldTujianItems=save.tujianItems.ToList();
        var oldTujianAffixs=save.tujianAffixs.ToList();
        try {
            foreach (var dto in result.drops) {
                var marker = Marker + dto.instanceId;
                // A marked drop is skipped, and an unmarked drop already present is only marked,
                // so replaying a receipt does not grant twice.
                if (save.GetEventStat(marker) <= 0) {
                    if (!Inventory(save).Any(x => x != null &&
                        x.instanceId == dto.instanceId))
                        ItemGrant.GrantToBagOrWarehouse(ServerBattleDropClient.BuildItem(dto));
                    save.UpdateEventStat(marker,1);
                }
            }
            // The battle marker is set after every drop and before the checkpoint; if the
            // checkpoint throws, the catch undoes it too.
            save.UpdateEventStat(BattleMarker+pending.id,1);
            checkpoint();
        }
        catch
        {
            save.items.Clear(); save.items.AddRange(oldItems);
            save.warehouseList.Clear(); save.warehouseList.AddRange(oldWarehouse);
            foreach (var entry in snapshot) entry.Key.num=entry.Value;
            save.eventDic.Clear();
            foreach (var marker in oldMarkers) save.eventDic.Add(marker.Key,marker.Value);
            save.tujianItems.Clear(); save.tujianItems.AddRange(oldTujianItems);
            save.tujianAffixs.Clear(); save.tujianAffixs.AddRange(oldTujianAffixs);
            throw;
        }
        // Reached only after a successful checkpoint; passes the account, zone, battle id and
        // drops to the hotfix layer.
        HotfixBridge.RequestEvent("battleDropReceived",JsonConvert.SerializeObject(new {
            accountId=j.State.account,zone=j.State.zone,battleId=pending.id,drops=result.drops}));
        j.Complete(pending);
        // Item markers are dropped once the intent is complete; the battle marker stays and stops
        // a re-apply.
        foreach (var drop in result.drops) save.eventDic.Remove(Marker+drop.instanceId);
    }

    private void Update()
    {
        // Nothing new is sent while a request is in flight; past the deadline the generation bump
        // voids its callback, the request is cancelled, and the next send waits five seconds.
        if (ticket != 0) {
            if (Time.realtimeSinceStartup >= deadline) {
                generation++;
                NetManager.Instance?.Client?.CancelPending(ticket,"settlement recovery timeout");
                ticket = 0;
                next = Time.realtimeSinceStartup + 5;
            }
            return;
        }
        var n=NetManager.Instance;
        // Sends only while connected, online, with a save owned by the current account, and not
        // during busy battle scenes, pause, or pending ServerBattleDropClient work.
        if (Time.realtimeSinceStartup<next||n==null||!n.Connected||!SaveManager.OnlineMode||
            !SaveManager.SaveBelongsToCurrentAccount()) return;
        var game = GameManager.GetInstance();
        if (game == null || game.BattleSceneBusy() || game.isPause ||
            ServerBattleDropClient.Waiting ||
            ServerBattleDropClient.NeedServerSettlement) return;
        next = Time.realtimeSinceStartup + 5;
        try {
            var j=Current();
            if (j.State.pending.Count==0) return;
            // Takes turns across intents: with 3 pending, successive sends use index 0, 1, 2, 0.
            var pending=j.State.pending[cursor++ % j.State.pending.Count];
            var save = SaveManager.GetSavePlayer();
            var request = ++generation;
            deadline = Time.realtimeSinceStartup + 8;
            ticket=n.Client.SendTracked(pending.op,pending.json,reply=> {
                // Replies from a timed-out or later-replaced request are ignored.
                if (request != generation) return;
                ticket=0;
                // If the account, zone or save changed while waiting, the reply is ignored and the
                // intent stays pending.
                if (!SaveManager.OnlineMode || NetSession.AccountId != j.State.account ||
                    NetSession.ServerId != j.State.zone ||
                    !ReferenceEquals(SaveManager.GetSavePlayer(), save) ||
                    !SaveManager.SaveBelongsToCurrentAccount()) return;
                // An error code leaves the intent for a later send.
                if (reply == null || reply.code != 0) return;
                try {
                    // Drop replies go through ApplyConfirmed; other ops complete only when WbEnd
                    // reports settled.
                    if (pending.op == ServerBattleDropClient.SettleOp) ApplyConfirmed(j,pending,save,
                        JsonConvert.DeserializeObject<BattleClientSettleResult>(reply.data),
                        ()=>WorldBossReceiptCheckpoint.Save(save));
                    else {
                        var done = JsonConvert.DeserializeObject<WbEnd>(reply.data);
                        if (done==null || !done.settled) return;
                        j.Complete(pending);
                    }
                } catch (Exception ex) {
                    // Exceptions here leave the intent pending for the next round.
                    Debug.LogWarning("[BattleSettlement] 回执保留待重试：" + ex.Message);
                }
            });
        } catch (Exception ex) {
            Debug.LogWarning("[BattleSettlement] 暂未恢复：" + ex.Message);
            // Failures from Current or the send push the next attempt out to thirty seconds.
            next = Time.realtimeSinceStartup + 30;
        }
    }
}
