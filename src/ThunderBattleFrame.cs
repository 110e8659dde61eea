using System;
using UnityEngine;

/// <summary>雷暴战车：贴住战斗视框。</summary>
internal class ThunderBattleFrame : MonoBehaviour
{
    internal void KeepInFrame(Camera camera)
    {
        throw new NotImplementedException();
    }
}
