/*
 * Keeps an in-memory, lock-guarded list of battle events in the order they are added, up to a
 * fixed cap. AddAct and AddHeal build events from battle objects and hand them to Add. Add drops
 * an event when logging is disabled or the list is full. Snapshot copies the list under the lock,
 * and Digest joins each event's ToLine output with newlines into one string.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 战斗事件账（联机对战用）。
/// 动作、命中、治疗按发生顺序记进来，上限 4000 条；
/// Snapshot 取只读副本，Digest 把整本账凝成一串字符串供校验。
/// 开关：BattleEventLog.Enabled = false/true。
/// </summary>
public static class BattleEventLog
{
    /// <summary>
    /// Once 4000 events are held, further adds are dropped silently until Clear empties the list.
    /// </summary>
    private const int Cap = 4000;
    private static readonly List<BattleEvent> _events = new List<BattleEvent>();
    private static readonly object _lock = new object();

    public static bool Enabled = true;

    public static int Count { get { lock (_lock) return _events.Count; } }

    //清账。
    public static void Clear()
    {
        lock (_lock) _events.Clear();
    }

    //单位动手时记一笔动作（客户端照这条复播动作演出）。
    public static void AddAct(BattleCommand bc)
    {
        if (bc == null) return;
        // The unit key is preferred; if it is null or empty the battler name is used, and with no
        // user the actor is an empty string.
        string who = !string.IsNullOrEmpty(bc.user != null ? BattleUnitId.KeyOf(bc.user) : null) ? BattleUnitId.KeyOf(bc.user) : (bc.user != null ? bc.user.battlerName : "");
        string targetK = bc.targets != null && bc.targets.Count > 0 && bc.targets[0] != null ? BattleUnitId.KeyOf(bc.targets[0]) : "";
        Debug.Log("[BattleEvent] AddAct who=" + who + " kind=" + ((int)bc.originType) + " id=\"" + bc.originId + "\" 目标=" + targetK + "（客户端照这条复播动作演出）");
        // Acts are stored with turn 0 and hpAfter -1, and only the first target is recorded.
        Add(new BattleEvent
        {
            kind = BattleEventKind.Act,
            turn = 0,
            fromUnit = who,
            toUnit = targetK,
            value = 0,
            hpAfter = -1,
            actionKind = (int)bc.originType,
            actionId = bc.originId ?? "",
            note = "act"
        });
    }

    //满四千条就不往里塞了，防爆内存。
    public static void Add(BattleEvent e)
    {
        if (!Enabled) return;
        lock (_lock)
        {
            if (_events.Count >= Cap) return;
            _events.Add(e);
        }
    }

    /// <summary>只读副本。</summary>
    public static List<BattleEvent> Snapshot()
    {
        // This returns a new list, so callers can read it without holding the lock while other
        // code keeps adding.
        lock (_lock) return new List<BattleEvent>(_events);
    }

    //记一笔治疗。
    public static void AddHeal(Battler who, int hpAfter, int delta, string note = "")
    {
        if (who == null) return;
        BattleManager m = BattleManager.GetInstance();
        //value：治了多少；fromUnit/toUnit = 自己；note = 缘由
        Add(new BattleEvent
        {
            kind = BattleEventKind.Heal,
            turn = m != null ? m.turnNum : 0,
            fromUnit = BattleUnitId.KeyOf(who),
            toUnit = BattleUnitId.KeyOf(who),
            value = delta,
            hpAfter = hpAfter,
            note = note ?? ""
        });
    }

    /// <summary>事件账凝成一串字符串（每项一行）。</summary>
    public static string Digest()
    {
        List<BattleEvent> list = Snapshot();
        // 32 characters per event is only the starting capacity; the builder grows as needed.
        StringBuilder sb = new StringBuilder(list.Count * 32);
        for (int i = 0; i < list.Count; i++) sb.Append(list[i].ToLine()).Append('\n');
        return sb.ToString();
    }

}
