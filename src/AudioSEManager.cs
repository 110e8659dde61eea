using System;
using UnityEngine;

// 大地图与战斗共用的音效
internal class AudioSEManager : MonoBehaviour
{
    static AudioSEManager instance;
    public static AudioSEManager GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }

    internal void OnEscape()
    {
        throw new NotImplementedException();
    }

    internal void OnEnemyShow()
    {
        throw new NotImplementedException();
    }

    /// <summary>上下战车（也用作开关门、传送带开关的声音）</summary>
    internal void OnUpdownTank()
    {
        throw new NotImplementedException();
    }
}
