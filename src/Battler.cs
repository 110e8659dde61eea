/*
 * One battle unit, either a party actor (actorStat set) or an enemy (enemy fields and config).
 * Most getters branch on actorStat: actors take HP, attack and defense from their level, enemies
 * from their config scaled by legend level. TakeDamage sends damage through tank armor and tank
 * parts before HP. Buffs sit in a private dictionary of counts and intensities.
 * GetBattleCommandPageAtk builds the attack commands that the menu and teammate sync both use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>战斗单位（我方角色 / 敌人），挂在 Battler 预制体上。</summary>
public class Battler : MonoBehaviour
{
    public string id;
    public string battlerName;
    public BattlerTeam battlerTeam;
    /// <summary>敌方到达序（BuildEnemiesInfo 写回权威排位）。</summary>
    public int battleSeq;
    /// <summary>我方上场位下标（InitForPlayer 的 index）。</summary>
    public int slotIndex;
    /// <summary>组队时队友的单位：其账号；本机单位为 0。</summary>
    internal long remoteOwner;
    /// <summary>我方角色；敌人为 null。</summary>
    public ActorStat actorStat;
    /// <summary>乘坐战车时的战车；步战为 null。</summary>
    public TankStat tankStat;
    /// <summary>
    /// HP of an enemy only; actors keep theirs on actorStat.hp.
    /// </summary>
    public int enemyHp;
    public int enemyHpMax;
    public int legendLevel;
    public string legendAffixId;
    public bool isLegendLevelUp;

    EnemyConfig enemyConfig;
    // buffId → (层数/回合数, 强度)
    readonly Dictionary<string, (int num, int intensity)> buffs = new Dictionary<string, (int num, int intensity)>();

    /// <summary>角色按等级的血上限。</summary>
    internal static int ActorHpMax(int level) { return 40 + level * 20; }

    /// <summary>竞技场里按角色规则结算。</summary>
    internal bool UsesActorBattleRules
    {
        get { return actorStat != null; }
    }

    /// <summary>按 id 读敌人配置：名字、血量（按传说等级）、战斗图；传说级带一条传说词条。</summary>
    internal void InitForEnemy(bool isRemote)
    {
        enemyConfig = DataUtil.GetEnemyConfigForBattle(id);
        battlerName = StringUtil.GetNameById(id);
        // Also fills enemyHpMax, so the enemy starts at full HP.
        enemyHp = GetEnemyHpMax();
        if (legendLevel > 0)
        {
            // A preset affix is kept; a new one is rolled only when it is empty.
            if (string.IsNullOrEmpty(legendAffixId)) legendAffixId = DataUtil.GetRandomLegendAffixId();
            AddBuffWithIntensity(legendAffixId, 1, 1);
        }
        var sr = GetComponent<SpriteRenderer>();
        var cs = enemyConfig != null ? enemyConfig.GetComponent<SpriteRenderer>() : null;
        // The config's sprite is copied only when both renderers and the sprite exist.
        if (sr != null && cs != null && cs.sprite != null) sr.sprite = cs.sprite;
    }

    internal void InitForPlayer(ActorStat actorStat, int index)
    {
        this.actorStat = actorStat;
        slotIndex = index;
        id = actorStat.id;
        battlerName = ActorNameLookup.Of(actorStat.id);
        // An empty tankId means the actor fights on foot.
        tankStat = string.IsNullOrEmpty(actorStat.tankId) ? null : SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
    }

    internal string GetBattlerName()
    {
        return battlerName;
    }

    internal int GetHp()
    {
        return actorStat != null ? actorStat.hp : enemyHp;
    }

    internal int GetHpMax()
    {
        return actorStat != null ? ActorHpMax(actorStat.level) : enemyHpMax;
    }

    internal float GetHpRate()
    {
        // For 30 of 120 HP this gives 0.25.
        return (float)GetHp() / GetHpMax();
    }

    /// <summary>当前传说等级下的敌人血上限（同时记进 enemyHpMax）。</summary>
    internal int GetEnemyHpMax()
    {
        // No config gives 0; hpMax 100 at legend level 2 gives 300.
        enemyHpMax = enemyConfig == null ? 0 : enemyConfig.hpMax * (legendLevel + 1);
        return enemyHpMax;
    }

    /// <summary>本身的攻击力（角色按等级，敌人按配置）；武器、炮弹另加。</summary>
    internal int GetAtk()
    {
        // A level 5 actor gives 20.
        if (actorStat != null) return 10 + actorStat.level * 2;
        return enemyConfig != null ? enemyConfig.atk : 0;
    }

    /// <summary>防御力；被破甲时减半。</summary>
    internal int GetDef()
    {
        int def = actorStat != null ? actorStat.level + 1 : enemyConfig != null ? enemyConfig.def : 0;
        // Pojia halves defense, rounding down: 7 becomes 3.
        return GetBuffNum(Action_Pojia.BuffId) != null ? def / 2 : def;
    }

    /// <summary>Item1 = 剩余血量，Item2 &gt; 0 = 打在战车部件上。</summary>
    internal (int, int) TakeDamage(int damage, Battler atker)
    {
        int total = damage, partHit = 0;
        if (tankStat != null)
        {
            // 战车装甲 sp 先挡；打穿的部分打坏一个部件，部件都坏了才伤到人
            int absorbed = Mathf.Min(tankStat.sp, damage);
            tankStat.sp -= absorbed;
            damage -= absorbed;
            if (absorbed > 0) TankEquipHideSp.Emit(this, null);   // 底盘：装甲变了
            // The remaining 20 breaks one part and is returned as partHit with HP untouched;
            // damage reaches HP only when no unbroken part is left.
            if (damage > 0 && BreakTankPart())
            {
                partHit = damage;
                damage = 0;
            }
        }
        // HP stops at 0.
        if (actorStat != null) actorStat.hp = Mathf.Max(0, actorStat.hp - damage);
        else enemyHp = Mathf.Max(0, enemyHp - damage);
        Debug.Log("[Battle] " + battlerName + " 受到 " + total + " 点伤害，剩余 HP " + GetHp() + (tankStat != null ? " SP " + tankStat.sp : ""));
        return (GetHp(), partHit);
    }

    bool BreakTankPart()
    {
        var ok = new List<ItemInstance>();
        // Null holes count as empty, and null or broken parts cannot be picked.
        foreach (var hole in tankStat.holes ?? new ItemInstance[0])
            if (hole != null && hole.tankSituation != TankEquipSituation.Broken) ok.Add(hole);
        if (ok.Count == 0) return false;
        // Each unbroken part has an equal chance.
        var part = ok[UnityEngine.Random.Range(0, ok.Count)];
        part.tankSituation = TankEquipSituation.Broken;
        TankEquipHideSp.Emit(this, part);
        Debug.Log("[Battle] " + battlerName + " 的" + StringUtil.GetNameById(part.id) + "被破坏了");
        return true;
    }

    internal void AddBuffWithIntensity(string buffId, int num, int intensity)
    {
        // Stacking adds counts and keeps the stronger intensity: (2,3) plus (1,1) gives (3,3).
        if (buffs.TryGetValue(buffId, out var b)) buffs[buffId] = (b.num + num, Mathf.Max(b.intensity, intensity));
        else buffs[buffId] = (num, intensity);
    }

    internal void RemoveBuff(string buffId)
    {
        buffs.Remove(buffId);
    }

    /// <summary>没有该 Buff 时为 null。</summary>
    internal int? GetBuffNum(string buffId)
    {
        return buffs.TryGetValue(buffId, out var b) ? b.num : (int?)null;
    }

    internal int GetBuffIntensity(string buffId)
    {
        return buffs.TryGetValue(buffId, out var b) ? b.intensity : 0;
    }

    /// <summary>可编号的进攻指令（人类武器或空手、战车武器、炮弹、技能）的一页；Item2 = 总条数。</summary>
    internal (List<BattleCommand>, int) GetBattleCommandPageAtk(int page, int pageSize)
    {
        var all = new List<BattleCommand>();
        if (actorStat != null)
        {
            foreach (var item in actorStat.equiped ?? new ItemInstance[0])
                if (item != null && DataUtil.TryGetItemData(item.id, out ItemData data) && data.itemType == ItemType.Human && data.atk > 0)
                    all.Add(BattleCommand.NewForItem(this, BattleCommanType.HumanWeapon, item, data, 0));
        }
        // With no actor or no human weapon that has attack, a bare-hand attack is added, so the
        // list is never empty.
        if (all.Count == 0) all.Add(new BattleCommand { user = this, originType = BattleCommanType.HumanWeapon, originTimes = 1 }); // 空手
        if (tankStat != null)
        {
            for (int i = 0; i < (tankStat.holes?.Length ?? 0); i++)
                if (tankStat.holes[i] != null && DataUtil.TryGetItemData(tankStat.holes[i].id, out ItemData data))
                    all.Add(BattleCommand.NewForItem(this, BattleCommanType.TankWeapon, tankStat.holes[i], data, i));
            foreach (var ammo in tankStat.ammos)
                if (ammo.num > 0 && DataUtil.TryGetItemData(ammo.id, out ItemData data))
                    all.Add(BattleCommand.NewForItem(this, BattleCommanType.TankAmmo, ammo, data, 0));
        }
        if (actorStat != null)
        {
            foreach (var skill in actorStat.skills)
                if (skill.useTimesLeft > 0 && DataUtil.TryGetSkillConfig(skill.id, out SkillConfig config))
                    all.Add(new BattleCommand { user = this, originType = BattleCommanType.HumanSkill, originId = skill.id, originRange = config.range,
                        originTimes = 1, skillInstance = skill, originSkillForUseTime = skill });
        }
        // Start is clamped: with 6 commands and size 4, page 1 gives 2 commands and page 2 gives
        // none.
        int start = Mathf.Min(page * pageSize, all.Count);
        return (all.GetRange(start, Mathf.Min(pageSize, all.Count - start)), all.Count);
    }

    internal void PlaySE(AudioClip clip)
    {
        // Nothing plays when the clip or the sound manager is missing.
        if (clip != null && BattleSEManager.GetInstance() != null) BattleSEManager.GetInstance().PlaySE(clip);
    }
}
