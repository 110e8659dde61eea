/*
 * Builds and runs the command menu for one unit. Active gathers the unit's attack commands and
 * usable items, always adds Fangyu, Yanhu and Escape, then claims input through activeUI. Update
 * moves a wrapping cursor, and A confirms. Single-target commands go to BattleTargetPanel, whose
 * cancel reopens this menu; every other path ends in Submit, which releases input and passes the
 * command to BattleManager.OnCommandConfirmed. activeUI is the shared marker both panels check to
 * know which one reads input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 战斗指令菜单：为一名队员列出武器攻击、战车武器和炮弹、技能、道具、防御、掩护、逃跑；
/// 摇杆上下选，A 确认（单体指令接着开目标面板）。
/// </summary>
internal class BattleMenuPanel : MonoBehaviour
{
    static BattleMenuPanel instance;
    public static BattleMenuPanel GetInstance() { return instance; }

    /// <summary>当前接受输入的界面</summary>
    internal GameObject activeUI;
    internal List<BattleCommand> options = new List<BattleCommand>();
    internal int cursor;
    Battler battler;
    /// <summary>
    /// Frame in which input was claimed; presses in that frame are ignored so the press that opened
    /// the menu does not also confirm.
    /// </summary>
    int openedFrame;
    bool upHeld, downHeld;

    void Awake()
    {
        instance = this;
    }

    /// <summary>为 battler 打开指令菜单</summary>
    internal void Active(Battler battler)
    {
        this.battler = battler;
        // The attack list always has at least the bare-hand entry and three fixed commands follow,
        // so options is never empty when Update divides by its count.
        options = battler.GetBattleCommandPageAtk(0, 99).Item1;
        foreach (var item in SaveManager.GetSavePlayer().items)
            if (BattleManager.GetInstance().AvailableArenaItemCount(item) > 0 && DataUtil.TryGetItemData(item.id, out ItemData data) && data.level == 0 && data.GetComponent<I_Action>() != null)
                options.Add(BattleCommand.NewForItem(battler, BattleCommanType.HumanItem, item, data, 0));
        options.Add(BattleCommand.NewForFangyu(battler));
        options.Add(new BattleCommand { user = battler, originType = BattleCommanType.Yanhu, originRange = AttackRange.Self });
        options.Add(new BattleCommand { user = battler, originType = BattleCommanType.Escape, originRange = AttackRange.Self });
        cursor = 0;
        gameObject.SetActive(true);
        Accept();
        Debug.Log("[BattleMenu] " + battler.GetBattlerName() + "：" + string.Join(" | ", options.Select(Label)));
    }

    void Accept()
    {
        activeUI = gameObject;
        openedFrame = Time.frameCount;
    }

    internal static string Label(BattleCommand c)
    {
        string name = StringUtil.GetNameById(c.originId);
        switch (c.originType)
        {
            // A weapon command with no item instance is the bare-hand attack.
            case BattleCommanType.HumanWeapon: return c.itemInstance == null ? "攻击" : "攻击·" + name;
            case BattleCommanType.TankWeapon:
                return name + (c.itemInstance.tankSituation == TankEquipSituation.Broken ? "（坏）" : "（弹" + c.itemInstance.ammoNum + "）");
            case BattleCommanType.TankAmmo:
            case BattleCommanType.HumanItem: return name + "×" + c.itemInstance.num;
            case BattleCommanType.HumanSkill: return name + "（剩" + c.skillInstance.useTimesLeft + "）";
            case BattleCommanType.Fangyu: return "防御";
            case BattleCommanType.Yanhu: return "掩护";
            // Escape and any type not listed above land here.
            default: return "逃跑";
        }
    }

    /// <summary>技能指令的说明（技能预制上的 I_Description；存档里的技能不记等级，都是 1 级）；别的指令为 null。</summary>
    internal static string Description(BattleCommand c)
    {
        // Any non-skill command, or a skill with no config, gives null.
        if (c.originType != BattleCommanType.HumanSkill || !DataUtil.TryGetSkillConfig(c.originId, out SkillConfig config)) return null;
        var des = config.GetComponent<I_Description>();
        return des != null ? des.GetDescription(1) : null;
    }

    void Update()
    {
        // Reads input only while this menu holds activeUI, and not in the frame it was claimed.
        if (activeUI != gameObject || Time.frameCount == openedFrame) return;
        var joy = InputManager.GetInstance()?.myJoystickController;
        if (joy == null) return;
        bool up = Press(joy.arrowUpBtn, ref upHeld);
        bool down = Press(joy.arrowDownBtn, ref downHeld);
        if (up || down)
        {
            // Adding Count-1 steps back with wraparound; with 5 options, up from 0 gives 4 and
            // down from 4 gives 0. Up wins if both fire.
            cursor = (cursor + (up ? options.Count - 1 : 1)) % options.Count;
            Debug.Log("[BattleMenu] > " + Label(options[cursor]));
            string des = Description(options[cursor]);
            if (des != null) Debug.Log("[BattleMenu] " + des);
        }
        else if (joy.aBtn.IsClick())
        {
            Confirm();
        }
    }

    /// <summary>方向键点一下，或按下的那一帧，算按一次。</summary>
    internal static bool Press(ButtonExtension button, ref bool held)
    {
        // edge is true only in the first frame a held button reads as pressed; held carries the
        // state into the next frame.
        bool edge = button.IsPressing() && !held;
        held = button.IsPressing();
        // A click also counts, so a tap the pressing check missed still moves the cursor once.
        return edge || button.IsClick();
    }

    /// <summary>确认光标处的指令：单体的先选目标（道具选队友，其余选敌人）。</summary>
    void Confirm()
    {
        var command = options[cursor];
        if (command.originRange != AttackRange.Single)
        {
            Submit(command);
            return;
        }
        // Items target the user's own team; everything else targets the other team.
        var team = command.originType == BattleCommanType.HumanItem ? battler.battlerTeam
            : battler.battlerTeam == BattlerTeam.Player ? BattlerTeam.Enemy : BattlerTeam.Player;
        // Cancelling the target panel shows this menu again and reclaims input, keeping the same
        // options and cursor.
        BattleTargetPanel.GetInstance().Open(BattleManager.GetInstance().GetAliveBattlers(team),
            target => { command.targets = new List<Battler> { target }; Submit(command); },
            () => { gameObject.SetActive(true); Accept(); });
    }

    void Submit(BattleCommand command)
    {
        // Input is released before OnCommandConfirmed so the next Active call can claim it.
        activeUI = null;
        gameObject.SetActive(false);
        BattleManager.GetInstance().OnCommandConfirmed(battler, command);
    }

    /// <summary>刷新底部的我方状态栏</summary>
    internal void RefreshBottom()
    {
        var status = BattleManager.GetInstance().GetAliveBattlers(BattlerTeam.Player)
            .Select(b => b.GetBattlerName() + " HP " + b.GetHp() + "/" + b.GetHpMax() + (b.tankStat != null ? " SP " + b.tankStat.sp : ""));
        Debug.Log("[BattleMenu] 我方：" + string.Join(" | ", status));
    }

    /// <summary>ui 是否就是当前接受输入的界面</summary>
    internal bool IsUIEnable(GameObject ui)
    {
        // The panel must hold activeUI and also be active in the hierarchy.
        return ui != null && activeUI == ui && ui.activeInHierarchy;
    }

    /// <summary>挂机：确认默认攻击；返回 true 表示接着要确认目标面板</summary>
    internal bool TryConfirmHangupAttack()
    {
        // Cursor 0 is the first attack command: the first human weapon, or the bare hand.
        cursor = 0;
        Confirm();
        // True means the default attack is single-target and the target panel now holds input.
        return activeUI != null && activeUI == BattleTargetPanel.GetInstance().gameObject;
    }
}
