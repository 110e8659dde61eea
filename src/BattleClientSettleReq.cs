/*
 * Payload for the drop settlement request: the battle id, plus the id, legend level and max HP of
 * each defeated enemy.
 */
using System.Collections.Generic;

/// <summary>战斗掉落结算请求（op 60）。battleId 必须以字符串原名序列化：结算记录按它校验。</summary>
internal class BattleClientSettleReq
{
    public string battleId;
    /// <summary>本场击败的敌人</summary>
    public List<Enemy> enemies = new List<Enemy>();

    internal class Enemy
    {
        public string id;
        public int legendLevel;
        public int hpMax;
    }
}
