/*
 * Click-to-continue narration overlay. Awake registers the static instance, wires the Button click
 * and hides the panel. Open stores the text and the close callback, shows the panel and then calls
 * onOpen directly, so onOpen must not be null. Clicks call onClose only when clickToClose was set,
 * and Close just hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>旁白框：盖住大地图，玩家点它一下继续。物体上要有 Button。</summary>
internal class AsidePanel : MonoBehaviour
{
    static AsidePanel instance;
    public static AsidePanel GetInstance() { return instance; }

    /// <summary>正在显示的旁白</summary>
    internal string text;
    Action onClose;
    bool clickToClose;

    void Awake()
    {
        instance = this;
        GetComponent<Button>().onClick.AddListener(OnClick);
        gameObject.SetActive(false);
    }

    /// <summary>显示 text 并调用 onOpen；clickToClose 时玩家点一下旁白框就调用 onClose（由它关掉旁白）</summary>
    internal void Open(string text, Action onOpen, Action onClose, bool clickToClose)
    {
        this.text = text;
        this.onClose = onClose;
        this.clickToClose = clickToClose;
        gameObject.SetActive(true);
        onOpen();
    }

    void OnClick()
    {
        if (clickToClose)
        {
            onClose();
        }
    }

    internal void Close()
    {
        gameObject.SetActive(false);
    }
}
