using System.Collections.Generic;

/// <summary>服务端掉落结算：联网时装备掉落只由服务端发放。</summary>
internal static class ServerBattleDropClient
{
    /// <summary>本场结算请求已发出，等回执</summary>
    internal static bool Waiting;
    /// <summary>本场战斗要由服务端结算掉落</summary>
    internal static bool NeedServerSettlement;
    /// <summary>本场击败的敌人，随结算请求发出</summary>
    internal static readonly List<BattleClientSettleReq.Enemy> Defeated = new List<BattleClientSettleReq.Enemy>();

    internal static void NoteEnemyDefeated(string enemyId, int legendLevel, int hpMax)
    {
        if (!NeedServerSettlement) return;
        Defeated.Add(new BattleClientSettleReq.Enemy { id = enemyId, legendLevel = legendLevel, hpMax = hpMax });
    }

    /// <summary>true = 这件装备只由服务端发放，本机不掷</summary>
    internal static bool BlockLocalEquipment(string itemId)
    {
        if (!NeedServerSettlement) return false;
        throw new System.NotImplementedException();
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
