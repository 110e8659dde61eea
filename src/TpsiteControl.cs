using UnityEngine;

/// <summary>传送点（交给 GameManager.OnTP）</summary>
internal class TpsiteControl : MonoBehaviour
{
    /// <summary>目的地（本地图上的格子中心）</summary>
    public Vector3 targetPos;
}
