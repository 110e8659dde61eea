/// <summary>
/// 取角色的显示名称。
/// </summary>
public static class ActorNameLookup
{
    /// <summary>
    /// 存档中为该角色设置过名字时返回该名字，否则返回 ID 本身（空 ID 返回空串）。
    /// </summary>
    public static string Of(string actorId)
    {
        // A null or empty id returns an empty string without touching the save.
        if (string.IsNullOrEmpty(actorId))
        {
            return "";
        }
        // Any exception while reading the save is swallowed, so the lookup falls back to returning
        // the id itself.
        try
        {
            var sp = SaveManager.GetSavePlayer();
            string n;
            // A dictionary entry with an empty name counts as unset, so the id is returned.
            if (sp != null && sp.nameDic != null && sp.nameDic.TryGetValue(actorId, out n) && !string.IsNullOrEmpty(n))
            {
                return n;
            }
        }
        catch
        {
        }
        return actorId;
    }
}
