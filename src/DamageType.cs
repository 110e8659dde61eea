/// <summary>伤害类型。默认值不能是 Heal（BattleFloatEvent.Present 见 Heal 就不飘字）。</summary>
internal enum DamageType
{
    Normal,
    Heal,
}
