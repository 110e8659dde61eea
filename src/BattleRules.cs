public static class BattleRules
{
    /// <summary>true=不发放本场掉落。</summary>
    public static bool NoDrop = false;
    /// <summary>true=本场不扣消耗。</summary>
    public static bool NoConsume = false;
    public static bool Friendly;
    public static bool PvpMode;
    public static string PvpOppTeamJson;
    public static long PvpOppAccount;
    public static bool PvpOppReady;
    internal static bool LocalArena { get { return HunterArenaPreview.InMatch; } }
    public static string Tag = "";
    public static void Clear() { NoDrop = false; NoConsume = false; Tag = ""; }
    public static void ClearFriendly()
    {
        Friendly = false;
        PvpMode = false;
        PvpOppTeamJson = null;
        PvpOppAccount = 0;
        PvpOppReady = false;
    }
    /// <summary>
    /// PvpMode is not checked here, so PvP alone, without Friendly, gives false.
    /// </summary>
    public static bool Any { get { return NoDrop || NoConsume || Friendly || !string.IsNullOrEmpty(Tag); } }
    public static string Describe()
    {
        return "noDrop=" + (NoDrop?1:0) + "\u0001noConsume=" + (NoConsume?1:0) + "\u0001friendly=" + (Friendly?1:0) + "\u0001tag=" + Tag;
    }
}
