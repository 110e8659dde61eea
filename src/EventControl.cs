/*
 * Shows text in the aside panel. When the panel's second callback fires, it closes the panel,
 * stores eventValue under eventId in the save if an id is set, and only then calls onFinish.
 * Callers therefore resume after the player dismisses the text, and the first callback does
 * nothing.
 */
using System;
using UnityEngine;

/// <summary>
/// 地图上的事件（12 层面前按 A、17 层脚下按 A、21 层踩上即触发）：
/// 显示旁白，关掉后把事件值记进存档（敌群的隐藏事件看的就是它），再回调 onFinish。
/// </summary>
internal class EventControl : MonoBehaviour, I_Event
{
    public string text;
    public string eventId;
    public int eventValue;

    public void ExcuteEvent(Action onFinish)
    {
        AsidePanel.GetInstance().Open(text, () => { }, () =>
        {
            AsidePanel.GetInstance().Close();
            if (!string.IsNullOrEmpty(eventId))
            {
                SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventValue);
            }
            onFinish();
        }, true);
    }
}
