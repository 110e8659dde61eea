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

    /// <summary>发放前调用。</summary>
    internal void NormalizeAmmo()
    {
        throw new NotImplementedException();
    }
}
