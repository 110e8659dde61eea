/// <summary>Buff 到期的时机。</summary>
internal enum BuffRemoveType
{
    BigTurnEnd,
}
