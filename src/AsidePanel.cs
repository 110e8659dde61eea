using System;
using UnityEngine;

/// <summary>旁白提示框</summary>
internal class AsidePanel : MonoBehaviour
{
    static AsidePanel instance;
    public static AsidePanel GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }

    /// <summary>玩家关掉提示时调用 onClose</summary>
    internal void Open(string text, Action onOpen, Action onClose, bool flag)
    {
        throw new NotImplementedException();
    }

    internal void Close()
    {
        gameObject.SetActive(false);
    }
}
