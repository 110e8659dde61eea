/// <summary>服务端发放的一件掉落。</summary>
internal class BattleDropDto
{
    public string instanceId;
    public string dropToken;
    /// <summary>
    /// Count of itemId granted in this drop.
    /// </summary>
    public int num;
    public string itemId;
}
