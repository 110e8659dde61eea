/*
 * Shared sound-effect player. Awake registers the static instance, and each On method plays its
 * clip by swapping the single AudioSource clip. Because of this, starting a new effect cuts off
 * the one that is already playing.
 */
using UnityEngine;

// 大地图与战斗共用的音效；物体上要有 AudioSource
internal class AudioSEManager : MonoBehaviour
{
    static AudioSEManager instance;
    public static AudioSEManager GetInstance() { return instance; }

    public AudioClip escapeAC;
    public AudioClip enemyShowAC;
    public AudioClip updownTankAC;

    void Awake()
    {
        instance = this;
    }

    internal void OnEscape()
    {
        PlaySE(escapeAC);
    }

    internal void OnEnemyShow()
    {
        PlaySE(enemyShowAC);
    }

    /// <summary>上下战车（也用作开关门、传送带开关的声音）</summary>
    internal void OnUpdownTank()
    {
        PlaySE(updownTankAC);
    }

    void PlaySE(AudioClip audioClip)
    {
        GetComponent<AudioSource>().clip = audioClip;
        GetComponent<AudioSource>().Play();
    }
}
