/// <summary>指令类型（sic）。HumanItem 必须是 4：BattleEventLog 记 (int)originType。</summary>
internal enum BattleCommanType
{
    HumanWeapon,
    HumanSkill,
    TankWeapon,
    TankAmmo,
    HumanItem = 4,
    Fangyu,
    Yanhu,
    Idel,
    Escape,
}
