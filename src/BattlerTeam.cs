/// <summary>阵营。</summary>
public enum BattlerTeam
{
    /// <summary>
    /// Player is pinned to 0, so a default-initialised team reads as Player.
    /// </summary>
    Player = 0,
    Enemy,
}
