/*
 * Answers grid questions by probing 2D colliders at one point. CanMove and IsDownConveyer walk all
 * overlapping colliders, and the object lookups take one match on a layer mask.
 */
using System;
using UnityEngine;

/// <summary>按格子查询地图上的物体与碰撞。</summary>
internal static class TransformUtil
{
    /// <summary>Item1: position 处有传送带；Item2: 是竖向传送带（要连走两格）</summary>
    internal static (bool, bool) IsDownConveyer(Vector3 position)
    {
        // The first collider that has a ConveyerAnim decides the result, and any others are passed
        // over.
        foreach (Collider2D c in Physics2D.OverlapPointAll(position))
        {
            ConveyerAnim conveyer = c.GetComponent<ConveyerAnim>();
            if (conveyer != null)
            {
                return (true, conveyer.conveyerType2 == ConveyerType.UpDown);
            }
        }
        return (false, false);
    }

    /// <summary>
    /// 能否沿 direction 走进 position 这一格。ignoredLayers 层上的物体不算；传送带看进入的那一边开没开；
    /// 挡车墙只挡乘车的队伍；其余触发器不挡，实体碰撞挡。
    /// </summary>
    internal static bool CanMove(Vector3 position, Vector2 direction, int[] ignoredLayers)
    {
        // Any overlapping collider can block the move; it is allowed only if none does, so an
        // empty cell returns true.
        foreach (Collider2D c in Physics2D.OverlapPointAll(position))
        {
            int layer = c.gameObject.layer;
            if (Array.IndexOf(ignoredLayers, layer) >= 0)
            {
                continue;
            }
            ConveyerAnim conveyer = c.GetComponent<ConveyerAnim>();
            if (conveyer != null)
            {
                // A conveyor decides by direction alone even when its collider is solid, because
                // this branch skips the isTrigger check.
                if (!conveyer.CanMove(direction))
                {
                    return false;
                }
            }
            else if (layer == LayerMask.NameToLayer("TankWall"))
            {
                // Tank walls block only while at least one person rides a tank; on foot they are
                // passed whatever their trigger state.
                if (SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0)
                {
                    return false;
                }
            }
            else if (!c.isTrigger)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>脚下可按 A 的物体（13 停车位，17 事件）</summary>
    internal static GameObject GetKeyAStepObj(Vector3 position)
    {
        // These masks are built from raw layer indices rather than layer names, so they follow the
        // project's layer order.
        return ObjAt(position, (1 << 13) | (1 << 17));
    }

    /// <summary>面前可按 A 的物体（7 NPC，12 事件，20 柜台）</summary>
    internal static GameObject GetKeyAFaceObj(Vector3 position)
    {
        return ObjAt(position, (1 << 7) | (1 << 12) | (1 << 20));
    }

    /// <summary>
    /// Unlike CanMove, this ignores whether anyone is riding and only reports whether a tank wall
    /// is present.
    /// </summary>
    internal static bool IsMoveToTankWall(Vector3 position)
    {
        return ObjAt(position, LayerMask.GetMask("TankWall")) != null;
    }

    /// <summary>position 处可推动的物体，没有为 null</summary>
    internal static GameObject GetMovePushEvent(Vector3 position)
    {
        return ObjAt(position, LayerMask.GetMask("Event_MovePush"));
    }

    static GameObject ObjAt(Vector3 position, int layerMask)
    {
        // OverlapPoint returns a single collider, so when several objects on these layers overlap,
        // only one is returned.
        Collider2D c = Physics2D.OverlapPoint(position, layerMask);
        return c != null ? c.gameObject : null;
    }
}
