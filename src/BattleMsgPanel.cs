/*
 * Shows one battle message at a time and calls its callback once, when the message ends. Show
 * replaces or appends the text and resets the timing. Update first ends the 0.15-second typing
 * phase. It then finishes auto messages after their seconds, and manual ones on A or B or after
 * 0.65 seconds in all. Close drops the callback without calling it.
 */
using System;
using UnityEngine;

/// <summary>
/// 战斗消息框。onFinish 必须回调：战斗流程只从它继续。
/// 文字先"播放" TypeSec 秒（IsAnimatingNow），之后等确认（NeedTipNow）：玩家按 A/B、PressEnter，
/// 或等满 WaitSec 秒自动翻页。OpenAuto 的消息不等确认，到时自动结束。
/// </summary>
internal class BattleMsgPanel : MonoBehaviour
{
    static BattleMsgPanel instance;
    public static BattleMsgPanel GetInstance() { return instance; }

    const float TypeSec = 0.15f;
    const float WaitSec = 0.5f;

    /// <summary>消息显示完，等玩家按确认</summary>
    internal bool NeedTipNow;
    /// <summary>文字还在播放</summary>
    internal bool IsAnimatingNow;
    /// <summary>框里现在的文字</summary>
    internal string text = "";

    Action pending;
    float openedAt;
    int openedFrame;
    float autoSeconds;

    void Awake()
    {
        instance = this;
    }

    /// <summary>needRefresh = 清空后再显示，否则接在上一行后面。</summary>
    internal void Open(string msg, bool needRefresh, Action onFinish, bool flag)
    {
        // -1 seconds marks a message that waits for confirmation.
        Show(msg, needRefresh, onFinish, -1f);
    }

    /// <summary>显示 seconds 秒后自动结束</summary>
    internal void OpenAuto(string msg, bool first, Action onFinish, float seconds, bool flag)
    {
        Show(msg, first, onFinish, seconds);
    }

    void Show(string msg, bool refresh, Action onFinish, float seconds)
    {
        gameObject.SetActive(true);
        // Appends on a new line only when refresh is false and text is not empty.
        text = refresh || string.IsNullOrEmpty(text) ? msg : text + "\n" + msg;
        Debug.Log("[BattleMsg] " + msg);
        // Opening again replaces an unfinished callback, which then never runs.
        pending = onFinish;
        openedAt = Time.time;
        openedFrame = Time.frameCount;
        autoSeconds = seconds;
        IsAnimatingNow = true;
        NeedTipNow = false;
    }

    void Update()
    {
        if (pending == null) return;
        float elapsed = Time.time - openedAt;
        if (IsAnimatingNow && elapsed >= TypeSec)
        {
            IsAnimatingNow = false;
            // Auto messages never set NeedTipNow, so PressEnter cannot end them.
            NeedTipNow = autoSeconds < 0f;
        }
        if (autoSeconds >= 0f)
        {
            if (elapsed >= autoSeconds) Finish();
            return;
        }
        var joy = InputManager.GetInstance()?.myJoystickController;
        // Presses in the opening frame are ignored so the key that opened the message does not
        // close it.
        bool pressed = Time.frameCount != openedFrame && joy != null && (joy.aBtn.IsClick() || joy.bBtn.IsClick());
        if (NeedTipNow && (pressed || elapsed >= TypeSec + WaitSec)) Finish();
    }

    void Finish()
    {
        var onFinish = pending;
        // Cleared before the call so the callback can open the next message without having its own
        // callback wiped.
        pending = null;
        NeedTipNow = false;
        IsAnimatingNow = false;
        onFinish?.Invoke();
    }

    internal void Close()
    {
        pending = null;
        NeedTipNow = false;
        IsAnimatingNow = false;
        text = "";
        gameObject.SetActive(false);
    }

    /// <summary>相当于玩家按确认</summary>
    internal void PressEnter()
    {
        if (NeedTipNow) Finish();
    }
}
