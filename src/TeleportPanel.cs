using UnityEngine;

/// <summary>传送界面；打开期间大地图不接受按键。</summary>
internal class TeleportPanel : MonoBehaviour
{
    static TeleportPanel instance;
    public static TeleportPanel GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }
}
