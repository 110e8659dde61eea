/*
 * Lets the player pick one battler from a list the caller gives, then reports it through onConfirm
 * or backs out through onCancel. Open takes activeUI from BattleMenuPanel, so only this panel
 * reads input while it is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>战斗目标选择：摇杆左右（或上下）换目标，A 确认，B 回到指令菜单。</summary>
internal class BattleTargetPanel : MonoBehaviour
{
    static BattleTargetPanel instance;
    public static BattleTargetPanel GetInstance() { return instance; }

    internal List<Battler> candidates = new List<Battler>();
    internal int cursor;
    Action<Battler> onConfirm;
    Action onCancel;
    int openedFrame;
    bool leftHeld, upHeld, rightHeld, downHeld;

    void Awake()
    {
        instance = this;
    }

    internal void Open(List<Battler> candidates, Action<Battler> onConfirm, Action onCancel)
    {
        this.candidates = candidates;
        this.onConfirm = onConfirm;
        this.onCancel = onCancel;
        cursor = 0;
        openedFrame = Time.frameCount;
        gameObject.SetActive(true);
        BattleMenuPanel.GetInstance().activeUI = gameObject;
        Debug.Log("[BattleTarget] " + string.Join(" | ", candidates.Select(b => b.GetBattlerName())));
    }

    void Update()
    {
        // Ignores the opening frame so the A press that confirmed the menu does not also pick a
        // target.
        if (!BattleMenuPanel.GetInstance().IsUIEnable(gameObject) || Time.frameCount == openedFrame) return;
        var joy = InputManager.GetInstance()?.myJoystickController;
        if (joy == null) return;
        // The non-short-circuit | runs both Press calls every frame, so each held flag stays
        // current.
        bool left = BattleMenuPanel.Press(joy.arrowLeftBtn, ref leftHeld) | BattleMenuPanel.Press(joy.arrowUpBtn, ref upHeld);
        bool right = BattleMenuPanel.Press(joy.arrowRightBtn, ref rightHeld) | BattleMenuPanel.Press(joy.arrowDownBtn, ref downHeld);
        // Left or up steps back by Count-1 with wraparound; left wins if both directions fire.
        int step = left ? candidates.Count - 1 : right ? 1 : 0;
        if (step != 0)
        {
            cursor = (cursor + step) % candidates.Count;
            Debug.Log("[BattleTarget] > " + candidates[cursor].GetBattlerName());
        }
        else if (joy.aBtn.IsClick()) ConfirmTarget();
        else if (joy.bBtn.IsClick())
        {
            // Hidden before onCancel so the callback can reopen the menu.
            gameObject.SetActive(false);
            onCancel();
        }
    }

    internal void ConfirmTarget()
    {
        gameObject.SetActive(false);
        // Hidden first, then the highlighted candidate is passed on.
        onConfirm(candidates[cursor]);
    }
}
