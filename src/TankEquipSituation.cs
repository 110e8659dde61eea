/// <summary>BattleEventHooks 按名字比较 "Broken"，勿改名。</summary>
public enum TankEquipSituation
{
    OK,
    Broken,
}
