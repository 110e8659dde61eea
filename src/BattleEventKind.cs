/// <summary>战斗事件账的事件种类。</summary>
internal enum BattleEventKind
{
    /// <summary>
    /// Act entries record actions, and ReplayArenaAct performs them again.
    /// </summary>
    Act,
    Damage,
    Miss,
    Heal,
    Buff,
}
