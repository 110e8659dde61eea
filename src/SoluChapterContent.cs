using System;

/// <summary>Solu 章节的剧情内容。</summary>
internal static class SoluChapterContent
{
    /// <summary>剧情遭遇战（enemyGroupName 可为 null）。</summary>
    internal static bool IsSoluEncounter(string locId, string enemyGroupName)
    {
        throw new NotImplementedException();
    }
}
