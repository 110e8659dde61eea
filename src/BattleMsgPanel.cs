using System;
using UnityEngine;

/// <summary>战斗消息框。onFinish 必须回调：战斗流程只从它继续。</summary>
internal class BattleMsgPanel : MonoBehaviour
{
    static BattleMsgPanel instance;
    public static BattleMsgPanel GetInstance() { return instance; }

    /// <summary>消息显示完，等玩家按确认</summary>
    internal bool NeedTipNow;
    /// <summary>文字还在播放</summary>
    internal bool IsAnimatingNow;

    void Awake()
    {
        instance = this;
    }

    internal void Open(string msg, bool needRefresh, Action onFinish, bool flag)
    {
        throw new NotImplementedException();
    }

    /// <summary>显示 seconds 秒后自动结束</summary>
    internal void OpenAuto(string msg, bool first, Action onFinish, float seconds, bool flag)
    {
        throw new NotImplementedException();
    }

    internal void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>相当于玩家按确认</summary>
    internal void PressEnter()
    {
        throw new NotImplementedException();
    }
}
