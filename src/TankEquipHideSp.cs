using System;
using UnityEngine;

/// <summary>战车部件（底盘或装备）的隐藏耐久。</summary>
public class TankEquipHideSp : MonoBehaviour
{
    public bool isDipan;
    public ItemInstance itemInstance;
    /// <summary>部件耐久（整数：直接拼进 JSON）。</summary>
    public int tehp;
    /// <summary>破坏线（整数：直接拼进 JSON）。</summary>
    public int tebroken;

    internal TankEquipSituation GetTankEquipSituation()
    {
        throw new NotImplementedException();
    }

    internal string GetMsgStr()
    {
        throw new NotImplementedException();
    }
}
