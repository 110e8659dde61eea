using System;
using UnityEngine;

internal static class SoluChapterRuntime
{
    /// <summary>true = 取消这一步</summary>
    internal static bool DismountBeforeHumanDoor(Vector3 target)
    {
        throw new NotImplementedException();
    }
}
