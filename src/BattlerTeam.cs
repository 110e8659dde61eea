/// <summary>阵营。Player 必须是 0（BattleFloatEvent 按 (int)battlerTeam == 0 判我方）。</summary>
public enum BattlerTeam
{
    Player = 0,
    Enemy,
}
