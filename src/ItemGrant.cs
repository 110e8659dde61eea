/*
 * Routes granted item instances into one of two places, chosen by whether DataUtil classifies the
 * item type as a tank item. Non-tank items go to the player's holdings through ItemUtil; tank
 * items go to the save's warehouse list. Both paths normalize ammo first. Both report the item to
 * BattleSettlementRecovery.MarkReceived only after it has been stored.
 */
using UnityEngine;

/// <summary>
/// 道具发放入口
///
/// 各接口的归宿：
/// - GrantToBagOrWarehouse：非坦克装备进背包、坦克装备进仓库，
///   作为普通拾取的统一入口
/// - GrantToWarehouse：一律入仓库 warehouseList，并覆盖图鉴
///
/// 先判断坦克装备再归宿，避免误装坦克到玩家的兵装库。
/// </summary>
public static class ItemGrant
{
    /// <summary>判断道具是否坦克装备（炮/车身/轮胎等）。</summary>
    public static bool IsTankEquip(string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
        {
            return false;
        }
        var dic = DataUtil.itemDataDic;
        if (dic == null)
        {
            return false;
        }
        ItemData data;
        // An id unknown to itemDataDic, or a missing table, counts as non-tank, so such an item
        // goes to the bag.
        if (!dic.TryGetValue(itemId, out data) || data == null)
        {
            return false;
        }
        return DataUtil.IsTankItem(data.itemType);
    }

    /// <summary>拾取发放：兵装类进背包，坦克装备类进仓库。</summary>
    public static void GrantToBagOrWarehouse(ItemInstance item)
    {
        if (item == null || string.IsNullOrEmpty(item.id))
        {
            return;
        }
        item.NormalizeAmmo();
        // GrantToWarehouse normalizes ammo again and marks receipt itself, hence the early return.
        if (IsTankEquip(item.id))
        {
            GrantToWarehouse(item);
            return;
        }
        ItemUtil.AddItemInstanceToPlayer(item);
        BattleSettlementRecovery.MarkReceived(item);
    }

    /// <summary>强制入仓库发放，覆盖图鉴。</summary>
    public static void GrantToWarehouse(ItemInstance item)
    {
        if (item == null || string.IsNullOrEmpty(item.id))
        {
            return;
        }
        item.NormalizeAmmo();
        var sp = SaveManager.GetSavePlayer();
        if (sp == null)
        {
            Debug.LogWarning("[ItemGrant] 无法入仓库：SavePlayer 为空 " + item.id);
            // Without a loaded save the item is dropped after the warning and is not marked as
            // received.
            return;
        }
        sp.OnTujianItem(item);
        sp.warehouseList.Add(item);
        BattleSettlementRecovery.MarkReceived(item);
    }
}
