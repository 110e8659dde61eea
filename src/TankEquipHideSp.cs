/*
 * Records one tank part's durability on the battler's GameObject and forwards it through the
 * battle event hooks. Emit reuses or adds the component, fills it from the chassis armor sp or
 * zero, and then emits. The status methods compare durability with the break line to pick OK or
 * Broken and colour the label.
 */
using UnityEngine;

/// <summary>战车部件（底盘或装备）的隐藏耐久：耐久 tehp 降到破坏线 tebroken（含）以下即损坏。</summary>
public class TankEquipHideSp : MonoBehaviour
{
    public bool isDipan;
    public ItemInstance itemInstance;
    /// <summary>部件耐久（整数：直接拼进 JSON）。</summary>
    public int tehp;
    /// <summary>破坏线（整数：直接拼进 JSON）。</summary>
    public int tebroken;

    /// <summary>
    /// 战车部件的状态变了：记到单位身上的这个组件里，经 BattleEventHooks 发给热更层。
    /// 底盘（part 为 null）的耐久就是装甲 sp；装备部件本数据里没有耐久，打穿就坏（耐久 0）。破坏线都是 0。
    /// </summary>
    internal static void Emit(Battler battler, ItemInstance part)
    {
        var hide = battler.GetComponent<TankEquipHideSp>();
        // Adding the component on first use leaves one per battler, and each later Emit overwrites
        // it.
        if (hide == null) hide = battler.gameObject.AddComponent<TankEquipHideSp>();
        hide.isDipan = part == null;
        hide.itemInstance = part;
        hide.tehp = part == null ? battler.tankStat.sp : 0;
        hide.tebroken = 0;
        BattleEventHooks.EmitPartState(battler.tankStat, hide);
    }

    internal TankEquipSituation GetTankEquipSituation()
    {
        return tehp <= tebroken ? TankEquipSituation.Broken : TankEquipSituation.OK;
    }

    /// <summary>状态文字（带状态色）：完好 / 损坏。</summary>
    internal string GetMsgStr()
    {
        return GetTankEquipSituation() == TankEquipSituation.Broken
            ? "<color=" + ConstantSet.TEXT_COLOR_RED_TANKSIDUATION + ">损坏</color>"
            : "<color=" + ConstantSet.TEXT_COLOR_GREEN_TANKSIDUATION + ">完好</color>";
    }
}
