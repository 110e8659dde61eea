namespace HunterNet.WorldBoss
{
    /// <summary>世界 Boss 结算回执（op 78）。</summary>
    internal class WbEnd
    {
        public bool settled;
    }
}
