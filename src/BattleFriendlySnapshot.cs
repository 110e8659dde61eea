/*
 * Saves, and later puts back, the parts of the player's save state that a friendly battle changes:
 * actor HP and skill uses left, tank SP, and item counts and ammo. Capture walks the current
 * SavePlayer and stores references to the live objects beside their scalar values. Restore writes
 * those values back into the same objects and then always clears. The static lists and the
 * _captured flag are shared, so a Capture made while one is held is ignored until Restore or Clear
 * runs.
 */
using System;
using System.Collections.Generic;
using HunterNet;
using UnityEngine;

/// <summary>
/// 友好对战：开打前拍快照，结算后回滚——进去什么样出来什么样。
/// 拍的是角色血量/技能剩余次数、战车 SP、物品数量/弹药。
/// </summary>
internal static class BattleFriendlySnapshot
{
    /// <summary>
    /// Each snap holds a reference to the live object plus the values to write back into it.
    /// </summary>
    private class ActorSnap { public ActorStat a; public int hp; public int[] skillUseLeft; }
    private class TankSnap { public TankStat t; public int sp; }
    private class ItemSnap { public ItemInstance it; public int num; public int ammo; }

    private static readonly List<ActorSnap> _actors = new List<ActorSnap>();
    private static readonly List<TankSnap> _tanks = new List<TankSnap>();
    private static readonly List<ItemSnap> _items = new List<ItemSnap>();
    private static bool _captured;

    /// <summary>
    /// 拍快照：从当前 SavePlayer 拍内存对象的引用 + 关键标量，不拍整份存档。
    /// </summary>
    public static void Capture()
    {
        if (_captured) return;
        Clear();
        try
        {
            SavePlayer sp = SaveManager.GetSavePlayer();
            // With no save player, nothing is captured and _captured stays false, so Restore will
            // do nothing.
            if (sp == null) return;
            if (sp.actors != null)
            {
                for (int i = 0; i < sp.actors.Count; i++)
                {
                    ActorStat a = sp.actors[i];
                    if (a == null) continue;
                    ActorSnap s = new ActorSnap { a = a, hp = a.hp };
                    if (a.skills != null)
                    {
                        s.skillUseLeft = new int[a.skills.Count];
                        for (int k = 0; k < a.skills.Count; k++)
                            s.skillUseLeft[k] = a.skills[k] != null ? a.skills[k].useTimesLeft : 0;
                    }
                    _actors.Add(s);
                    AddItems(a.equiped);
                }
            }
            if (sp.tanks != null)
            {
                for (int i = 0; i < sp.tanks.Count; i++)
                {
                    TankStat t = sp.tanks[i];
                    if (t == null) continue;
                    _tanks.Add(new TankSnap { t = t, sp = t.sp });
                    AddItems(t.holes);
                    AddItems(t.computer);
                    AddItems(t.engine);
                    AddItems(t.items);
                    AddItems(t.ammos);
                }
            }
            AddItems(sp.items);
            AddItems(sp.warehouseList);
            // The flag is set only after every list is filled; any exception clears the partial
            // data and leaves this battle without a rollback.
            _captured = true;
            Debug.Log("[PVP] 友好对战快照已拍：角色 " + _actors.Count + " 人、战车 " + _tanks.Count + " 辆、物品 " + _items.Count + " 件（打完整套回滚 = 进去什么样出来什么样）");
        }
        catch (Exception e)
        {
            Clear();
            Debug.LogWarning("[PVP] 拍快照失败（本场不做回滚，注意状态可能不还原）：" + e.Message);
        }
    }

    /// <summary>回滚到快照，之后清掉快照。</summary>
    public static void Restore()
    {
        if (!_captured) return;
        try
        {
            int actorN = 0, itemN = 0;
            for (int i = 0; i < _actors.Count; i++)
            {
                ActorSnap s = _actors[i];
                if (s == null || s.a == null) continue;
                s.a.hp = s.hp;
                if (s.skillUseLeft != null && s.a.skills != null)
                    for (int k = 0; k < s.skillUseLeft.Length && k < s.a.skills.Count; k++)
                        if (s.a.skills[k] != null) s.a.skills[k].useTimesLeft = s.skillUseLeft[k];
                actorN++;
            }
            for (int i = 0; i < _tanks.Count; i++)
            {
                TankSnap s = _tanks[i];
                if (s != null && s.t != null) s.t.sp = s.sp;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                ItemSnap s = _items[i];
                if (s != null && s.it != null) { s.it.num = s.num; s.it.ammoNum = s.ammo; itemN++; }
            }
            Debug.Log("[PVP] 友好对战已回滚：角色 " + actorN + " 人（血/技能次数）、战车 " + _tanks.Count + " 辆（SP）、物品 " + itemN + " 件（数量/弹药）");
        }
        catch (Exception e)
        {
            Debug.LogWarning("[PVP] 回滚失败（部分状态可能没还原）：" + e.Message);
        }
        finally
        {
            // This runs even when a write-back throws, so a failed restore is never retried with
            // the same snapshot.
            Clear();
        }
    }

    public static void Clear()
    {
        _actors.Clear(); _tanks.Clear(); _items.Clear(); _captured = false;
    }

    private static void AddItems(ItemInstance[] arr)
    {
        if (arr == null) return;
        for (int i = 0; i < arr.Length; i++) AddItem(arr[i]);
    }

    private static void AddItems(List<ItemInstance> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++) AddItem(list[i]);
    }

    private static void AddItem(ItemInstance it)
    {
        if (it == null) return;
        // Duplicate references are skipped, so an item reachable from several lists is saved and
        // restored once; each add scans the whole list.
        for (int i = 0; i < _items.Count; i++) if (ReferenceEquals(_items[i].it, it)) return;
        _items.Add(new ItemSnap { it = it, num = it.num, ammo = it.ammoNum });
    }
}
