using UnityEngine;

/// <summary>地图根物体上的配置</summary>
internal class GameSceneControl : MonoBehaviour
{
    /// <summary>城镇地图才有</summary>
    public string townId;
}
