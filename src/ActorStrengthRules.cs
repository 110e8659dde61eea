/// <summary>
/// 读入存档时整理角色强度：等级至少 1，血量不为负（0 = 倒下）。
/// 等级上限由 RuntimeTuning.ClampSaveToMaxLevel 管。
/// </summary>
internal static class ActorStrengthRules
{
    internal static void NormalizeSave(SavePlayer sp)
    {
        foreach (var actor in sp.actors)
        {
            if (actor == null) continue;
            if (actor.level < 1) actor.level = 1;
            if (actor.hp < 0) actor.hp = 0;
        }
    }
}
