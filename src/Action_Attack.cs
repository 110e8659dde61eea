/*
 * Resolves one attack command. Power is the user's attack, left out for tank weapons and ammo,
 * plus the item's atk. Each target is repeated originTimes times, the cost is paid, and a message
 * is shown, followed by the attack animation. Hit then walks the repeated list one entry at a
 * time: it rolls the damage, plays the hit animation, applies an optional self-heal and then
 * ApplyDamageCommon, whose callback moves to the next entry. onFinish runs after the last entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 攻击：人类武器、空手、战车武器、炮弹和敌人的攻击。每个目标按次数各打一下，
/// 命中、暴击、伤害按数据（攻击力、防御）掷出，交给受击特效和 ApplyDamageCommon。
/// </summary>
internal class Action_Attack : MonoBehaviour, I_Action
{
    public float hitRate = 0.9f;
    public float critRate = 0.1f;
    public GameObject atkAnim;
    public GameObject defAnim;
    public AudioClip atkSE;

    public void ActionStart(BattleCommand bc, Action onFinish)
    {
        var bm = BattleManager.GetInstance();
        DataUtil.TryGetItemData(bc.originId, out ItemData data);
        bool tank = bc.originType == BattleCommanType.TankWeapon || bc.originType == BattleCommanType.TankAmmo;
        // 战车的武器、炮弹只看自身威力；人用武器加上本人的攻击力
        int power = (tank ? 0 : bc.user.GetAtk()) + (data != null ? data.atk : 0);
        var hits = new List<Battler>();
        foreach (var t in bc.targets)
            for (int i = 0; i < Mathf.Max(1, bc.originTimes); i++) hits.Add(t);
        // The cost is paid before any roll, so ammo is spent even if every hit misses.
        Consume(bc);
        string msg = data != null ? bc.user.GetBattlerName() + "用" + StringUtil.GetNameById(bc.originId) + "攻击！"
                                  : bc.user.GetBattlerName() + "的攻击！";
        BattleMsgPanel.GetInstance().Open(msg, true, () => bm.PlayAtkAnim(atkAnim, bc.user, atkSE, () => Hit(bc, hits, 0, power, onFinish)), false);
    }

    static void Consume(BattleCommand bc)
    {
        if (BattleRules.NoConsume) return;
        if (bc.originType == BattleCommanType.TankWeapon && bc.itemInstance.ammoNum > 0)
            bc.itemInstance.ammoNum = Mathf.Max(0, bc.itemInstance.ammoNum - Mathf.Max(1, bc.originTimes));
        else if (bc.originType == BattleCommanType.TankAmmo && --bc.itemInstance.num <= 0 && !BattleRules.Friendly) // 友好对战：用完的留着等回滚
            bc.user.tankStat.ammos.Remove(bc.itemInstance);
    }

    void Hit(BattleCommand bc, List<Battler> hits, int i, int power, Action onFinish)
    {
        // 已被打倒的目标不再挨打
        while (i < hits.Count && hits[i].GetHp() <= 0) i++;
        if (i >= hits.Count)
        {
            onFinish();
            return;
        }
        var bm = BattleManager.GetInstance();
        var di = Roll(bc, hits[i], power);
        Action next = () => Hit(bc, hits, i + 1, power, onFinish);
        bm.PlayDefAnim(defAnim, hits[i], () =>
        {
            BattleFloatEvent.Present(di); // 命中表现（竞技场复播时只有 ReplayImpact）
            // 医疗词条：命中时按伤害回复攻击者，治疗先于伤害入账
            int affix = bc.user.GetBuffIntensity(BuffID.affix_yiliao);
            if (affix > 0 && !di.isMiss && di.damage > 0)
            {
                var heal = new DamageInput { atker = bc.user, defer = bc.user, bc = bc, type = DamageType.Heal,
                    healTargetPending = Mathf.Max(1, di.damage * affix / 10) };
                bm.ApplyDamageCommon(heal, () => bm.ApplyDamageCommon(di, next, false), false);
            }
            else bm.ApplyDamageCommon(di, next, false);
        });
    }

    DamageInput Roll(BattleCommand bc, Battler defer, int power)
    {
        var di = new DamageInput { atker = bc.user, defer = defer, bc = bc };
        if (UnityEngine.Random.value >= hitRate)
        {
            di.isMiss = true;
            return di;
        }
        di.isBaoji = GameSetting.MUST_BAOJI || UnityEngine.Random.value < critRate;
        // Defence is subtracted before doubling and halving. With power 50, a 1.0 roll and defence
        // 10: 40, then 80 on a crit, then 40 under fangyu. A negative result is floored to 0.
        float dmg = power * UnityEngine.Random.Range(0.9f, 1.1f) - defer.GetDef();
        if (di.isBaoji) dmg *= 2f;
        if (defer.GetBuffNum(BuffID.fangyu) != null) dmg /= 2f;
        di.damage = Mathf.Max(0, Mathf.RoundToInt(dmg));
        return di;
    }
}
