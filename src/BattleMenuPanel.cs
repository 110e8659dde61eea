using System;
using UnityEngine;

/// <summary>战斗指令菜单</summary>
internal class BattleMenuPanel : MonoBehaviour
{
    static BattleMenuPanel instance;
    public static BattleMenuPanel GetInstance() { return instance; }

    /// <summary>当前接受输入的界面</summary>
    internal GameObject activeUI;

    void Awake()
    {
        instance = this;
    }

    /// <summary>为 battler 打开指令菜单</summary>
    internal void Active(Battler battler)
    {
        throw new NotImplementedException();
    }

    internal void RefreshBottom()
    {
        throw new NotImplementedException();
    }

    /// <summary>ui 是否就是当前接受输入的界面</summary>
    internal bool IsUIEnable(GameObject ui)
    {
        throw new NotImplementedException();
    }

    /// <summary>挂机：确认默认攻击；返回 true 表示接着要确认目标面板</summary>
    internal bool TryConfirmHangupAttack()
    {
        throw new NotImplementedException();
    }
}
