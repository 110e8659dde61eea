using System;

internal static class ActorSkinResolver
{
    internal static ActorAppearance Of(string actorId)
    {
        throw new NotImplementedException();
    }
}
