/*
 * Decides whether a scripted Solu encounter applies by looking up the enemy group name in a set of
 * names. The location id plays no part in the check.
 */
using System.Collections.Generic;

/// <summary>Solu 章节的剧情内容。本数据里没有这一章的遭遇战。</summary>
internal static class SoluChapterContent
{
    static readonly HashSet<string> encounterGroups = new HashSet<string>();

    /// <summary>剧情遭遇战（enemyGroupName 可为 null）。</summary>
    internal static bool IsSoluEncounter(string locId, string enemyGroupName)
    {
        return enemyGroupName != null && encounterGroups.Contains(enemyGroupName);
    }
}
