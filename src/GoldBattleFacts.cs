/*
 * Collects the instance ids of battlers given a new life; repeated ids are stored once.
 */
using System.Collections.Generic;

/// <summary>战斗中登记过新生命的单位（按 InstanceID）。</summary>
internal static class GoldBattleFacts
{
    static readonly HashSet<int> lives = new HashSet<int>();

    internal static void NewLife(int instanceId)
    {
        lives.Add(instanceId);
    }
}
