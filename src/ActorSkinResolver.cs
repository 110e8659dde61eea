/*
 * Loads a unit's walking-sprite asset from Resources by id; Resources.Load returns null when no
 * such asset exists.
 */
using UnityEngine;

internal static class ActorSkinResolver
{
    /// <summary>角色的步行图（Resources/Data/ActorAppearance/角色 id）</summary>
    internal static ActorAppearance Of(string actorId)
    {
        return Resources.Load<ActorAppearance>("Data/ActorAppearance/" + actorId);
    }
}
