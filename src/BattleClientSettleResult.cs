/// <summary>服务端战斗结算回执（op 60）：本场的掉落。</summary>
internal class BattleClientSettleResult
{
    public string battleId;
    /// <summary>
    /// Each entry is one drop granted for this battle.
    /// </summary>
    public BattleDropDto[] drops;
}
