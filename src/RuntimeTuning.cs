/// <summary>
/// Caps each non-null actor's level at ConstantSet.MAX_ACTOR_LEVEL. Lower levels are untouched, and
/// sp.actors must not be null.
/// </summary>
internal static class RuntimeTuning
{
    /// <summary>角色等级超过 ConstantSet.MAX_ACTOR_LEVEL 的压到上限。</summary>
    internal static void ClampSaveToMaxLevel(SavePlayer sp)
    {
        foreach (var actor in sp.actors)
        {
            if (actor != null && actor.level > ConstantSet.MAX_ACTOR_LEVEL)
            {
                actor.level = ConstantSet.MAX_ACTOR_LEVEL;
            }
        }
    }
}
