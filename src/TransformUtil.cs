using System;
using UnityEngine;

/// <summary>按格子查询地图上的物体与碰撞。</summary>
internal static class TransformUtil
{
    /// <summary>Item1: position 处有传送带；Item2: 是竖向传送带（要连走两格）</summary>
    internal static (bool, bool) IsDownConveyer(Vector3 position)
    {
        throw new NotImplementedException();
    }

    internal static bool CanMove(Vector3 position, Vector2 direction, int[] ignoredLayers)
    {
        throw new NotImplementedException();
    }

    /// <summary>脚下可按 A 的物体（13 停车位，17 事件）</summary>
    internal static GameObject GetKeyAStepObj(Vector3 position)
    {
        throw new NotImplementedException();
    }

    /// <summary>面前可按 A 的物体（7 NPC，12 事件，20 柜台）</summary>
    internal static GameObject GetKeyAFaceObj(Vector3 position)
    {
        throw new NotImplementedException();
    }

    internal static bool IsMoveToTankWall(Vector3 position)
    {
        throw new NotImplementedException();
    }

    /// <summary>position 处可推动的物体，没有为 null</summary>
    internal static GameObject GetMovePushEvent(Vector3 position)
    {
        throw new NotImplementedException();
    }
}
