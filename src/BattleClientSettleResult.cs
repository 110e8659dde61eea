/// <summary>服务端战斗结算回执（op 60）。</summary>
internal class BattleClientSettleResult
{
    public string battleId;
    public int exp;
    public int gold;
    public BattleDropDto[] drops;
}
