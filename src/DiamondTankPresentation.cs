/*
 * Finds where a battler's visible model sits: the local position of an active TankInstance child,
 * or zero when the battler is on foot.
 */
using System;
using UnityEngine;

/// <summary>战车在战斗中的模型表现。</summary>
internal static class DiamondTankPresentation
{
    /// <summary>飘字等要加到单位位置上的模型偏移。</summary>
    internal static Vector3 BattleModelOffset(Battler b)
    {
        // 乘车时模型是子物体 TankInstance，飘字跟着它
        var tank = b.transform.Find("TankInstance");
        return tank != null && tank.gameObject.activeSelf ? tank.localPosition : Vector3.zero;
    }
}
