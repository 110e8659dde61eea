using UnityEngine;

internal static class MathUtil
{
    /// <summary>x、y 对齐到所在格子的中心（格子 1 单位，中心在 .5），z 不变</summary>
    internal static Vector3 FormatPos(Vector3 pos)
    {
        return new Vector3(Mathf.Floor(pos.x) + 0.5f, Mathf.Floor(pos.y) + 0.5f, pos.z);
    }
}
