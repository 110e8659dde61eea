namespace HunterNet.WorldBoss
{
    /// <summary>世界 Boss 结算（op 78）中一个账号的伤害。</summary>
    internal class WbAccountDamage
    {
        public long accountId;
        public long damage;
    }
}
