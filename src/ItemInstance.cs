/*
 * Serializable per-item record in the save. NormalizeAmmo clamps ammo against the item's
 * configured ammoMax.
 */
using System;

[Serializable]
public class ItemInstance
{
    public string id;
    public int num;
    public int ammoNum;                                             // 战车武器 0 = 没有弹药
    public string affixId;
    public int affixStar;
    public TankEquipSituation tankSituation;
    public string instanceId;                                       // 每件物品唯一
    public string dropToken;                                        // 服务端掉落凭据

    /// <summary>发放前调用：新到手的战车武器装满弹药，超过上限的压到上限。</summary>
    internal void NormalizeAmmo()
    {
        if (!DataUtil.TryGetItemData(id, out ItemData data) || data.ammoMax <= 0) return;
        // Example with ammoMax 10: ammo 0 or 15 becomes 10, and ammo 5 stays.
        if (ammoNum <= 0 || ammoNum > data.ammoMax) ammoNum = data.ammoMax;
    }
}
