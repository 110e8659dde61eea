using System;

internal static class ActorStrengthRules
{
    internal static void NormalizeSave(SavePlayer sp)
    {
        throw new NotImplementedException();
    }
}
