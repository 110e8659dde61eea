using System;
using UnityEngine;

internal class YierTownMap : MonoBehaviour
{
    /// <summary>世界坐标处的城镇地面能否行走</summary>
    internal bool IsWalkableWorld(Vector3 position)
    {
        throw new NotImplementedException();
    }
}
