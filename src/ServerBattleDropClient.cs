/*
 * Lets the server decide equipment drops for an online battle. The calls run in this order:
 * BeginBattle, NoteEnemyDefeated for each kill, BlockLocalEquipment before local equipment rolls,
 * and Settle at the end. All of them share the static fields, so only one battle is tracked at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HunterNet;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>服务端掉落结算：联网时装备掉落只由服务端发放。</summary>
internal static class ServerBattleDropClient
{
    internal const int SettleOp = 60;
    /// <summary>等回执的秒数，与补结算相同</summary>
    const float ReplyTimeout = 8f;

    /// <summary>本场结算请求已发出，等回执</summary>
    internal static bool Waiting;
    /// <summary>本场战斗要由服务端结算掉落</summary>
    internal static bool NeedServerSettlement;
    /// <summary>本场击败的敌人，随结算请求发出</summary>
    internal static readonly List<BattleClientSettleReq.Enemy> Defeated = new List<BattleClientSettleReq.Enemy>();
    static long ticket;

    /// <summary>开战：联网且存档归属已确认时，本场掉落交服务端结算；否则按本机掉落</summary>
    internal static void BeginBattle()
    {
        Defeated.Clear();
        Waiting = false;
        // All four conditions must hold. NetSession.ServerId is 0 until a sign-in succeeds, which
        // keeps settlement local before login.
        NeedServerSettlement = SaveManager.OnlineMode && SaveManager.SaveBelongsToCurrentAccount() &&
            SaveManager.OnlineAccountId == NetSession.AccountId && NetSession.ServerId > 0;
    }

    internal static void NoteEnemyDefeated(string enemyId, int legendLevel, int hpMax)
    {
        if (!NeedServerSettlement) return;
        Defeated.Add(new BattleClientSettleReq.Enemy { id = enemyId, legendLevel = legendLevel, hpMax = hpMax });
    }

    /// <summary>true = 这件装备只由服务端发放，本机不掷</summary>
    internal static bool BlockLocalEquipment(string itemId)
    {
        if (!NeedServerSettlement) return false;
        return DataUtil.TryGetItemData(itemId, out ItemData data) && data.level > 0;
    }

    /// <summary>
    /// 战斗结束：胜利且有击杀时先记入结算记录再发 op 60，等回执（最多 8 秒）后回调 onDone；
    /// 离线或没有击杀时直接回调。没等到的回执留给 BattleSettlementRecovery 重发。
    /// </summary>
    internal static IEnumerator Settle(bool isWin, Action onDone)
    {
        // When Send does not set Waiting (a loss, no kills, a failed record or no NetManager), the
        // wait below ends at once.
        if (isWin && NeedServerSettlement && Defeated.Count > 0) Send();
        float deadline = Time.realtimeSinceStartup + ReplyTimeout;
        while (Waiting && Time.realtimeSinceStartup < deadline) yield return null;
        if (Waiting)
        {
            // Cancelling drops the late reply, so OnReply never runs after onDone; the tracked
            // drop stays for the recovery path.
            NetManager.Instance?.Client?.CancelPending(ticket, "battle settlement timeout");
            Waiting = false;
        }
        NeedServerSettlement = false;
        Defeated.Clear();
        onDone();
    }

    static void Send()
    {
        var request = new BattleClientSettleReq { battleId = Guid.NewGuid().ToString("N"), enemies = Defeated.ToList() };
        try
        {
            // Recorded before sending, so a reply that never arrives can still be resent later. If
            // recording fails, nothing is sent.
            BattleSettlementRecovery.TrackDrop(request);
        }
        catch (InvalidOperationException ex)
        {
            Debug.LogWarning("[BattleSettlement] 本场掉落无法记录：" + ex.Message);
            return;
        }
        var net = NetManager.Instance;
        if (net == null) return;
        Debug.Log("[BattleSettlement] 本场掉落交服务端结算 " + request.battleId);
        // Set just before sending. A send without a link still yields a LinkLost reply on the next
        // Pump, and that reply clears Waiting.
        Waiting = true;
        ticket = net.Client.SendTracked(SettleOp, JsonConvert.SerializeObject(request), reply =>
        {
            Waiting = false;
            OnReply(reply);
        });
    }

    /// <summary>回执：掉落逐件入包（本机见证，逐件落标记），再确认结算、写检查点，并改写本场战果</summary>
    static void OnReply(NetReply reply)
    {
        // Includes LinkLost; the record stays unconfirmed for a later resend.
        if (reply.code != 0)
        {
            Debug.LogWarning("[BattleSettlement] 掉落暂未结算，稍后补发：" + reply.data);
            return;
        }
        try
        {
            var result = JsonConvert.DeserializeObject<BattleClientSettleResult>(reply.data);
            foreach (var dto in result.drops) ItemGrant.GrantToBagOrWarehouse(BuildItem(dto));
            // 服务端只结算掉落，金钱经验仍按本机
            string text = string.Join("|", result.drops.GroupBy(x => x.itemId).Select(g => g.Key + "," + g.Sum(x => x.num)));
            // Example: drops A×1, A×2 and B×1 give A,3|B,1, appended after the local drop text
            // with a | when both exist.
            if (text.Length > 0 && BattleResult.DropsText.Length > 0) text = BattleResult.DropsText + "|" + text;
            BattleResult.OverrideFromServer(BattleResult.Exp, BattleResult.Gold, text);
            // Confirmation comes last, so any failure while granting or rewriting leaves the
            // record unconfirmed.
            BattleSettlementRecovery.ConfirmDeliveredDrop(result);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[BattleSettlement] 回执保留待重试：" + ex.Message);
        }
    }

    internal static ItemInstance BuildItem(BattleDropDto dto)
    {
        return new ItemInstance
        {
            id = dto.itemId,
            num = dto.num,
            instanceId = dto.instanceId,
            dropToken = dto.dropToken
        };
    }
}
