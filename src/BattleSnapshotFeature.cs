/*
 * Saves and restores a battle in progress through one JSON file. NoteTurnStart overwrites it once
 * per turn with each unit's HP, armor and legend state plus the rewards so far; Clear deletes it
 * at settlement. owner marks which BattleManager the file belongs to. HasPending is true only
 * while there is no owner, and TryApplyPending claims the file before checking that location and
 * enemy group match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 战斗现场快照（续战）：每个大回合起点把现场（各单位血量/装甲/星级、已得经验金钱掉落）写进
/// persistentDataPath/BattleSnapshot.json；战斗结算时删掉。战斗被打断（退出、闪退）时文件留下，
/// 下一场同一敌群同一地点的战斗开打时贴回。
/// </summary>
internal static class BattleSnapshotFeature
{
    class Unit
    {
        /// <summary>
        /// The BattleUnitId key, used to match units when restoring.
        /// </summary>
        public string key;
        public int hp;
        public int sp;
        public int legendLevel;
        public string legendAffixId;
        public bool mutated;
    }

    class Snapshot
    {
        public string battle;
        public int turn;
        public int exp;
        public int gold;
        public Dictionary<string, int> items = new Dictionary<string, int>();
        public List<Unit> units = new List<Unit>();
    }

    // 正在记录（或已贴回）的那场战斗；它还在时文件是它自己的，不算待贴回
    static BattleManager owner;
    static int notedTurn;

    static string FilePath => Path.Combine(Application.persistentDataPath, "BattleSnapshot.json");

    /// <summary>
    /// Location plus enemy group prefab name; locId "L1" with prefab "G" gives "L1|G".
    /// </summary>
    static string BattleKey => BattleParam.locId + "|" + (BattleParam.enemyGroupPrefab != null ? BattleParam.enemyGroupPrefab.name : "");

    static Snapshot Read()
    {
        // A missing or unreadable file gives null, so nothing is restored.
        try { return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Snapshot>(File.ReadAllText(FilePath)) : null; }
        catch (Exception e) { Debug.LogWarning("[战斗快照] 读不出来：" + e.Message); return null; }
    }

    /// <summary>有一份被打断的战斗留下的现场。</summary>
    internal static bool HasPending => owner == null && File.Exists(FilePath);

    /// <summary>待贴回现场已打完的回合数。</summary>
    internal static int PendingTurn => Read()?.turn ?? 0;

    /// <summary>把待贴回的现场贴到 manager 上（同一地点同一敌群才贴），成功为 true。</summary>
    internal static bool TryApplyPending(BattleManager manager)
    {
        var snap = Read();
        // The file is claimed even on a mismatch, so HasPending turns false; -1 makes the next
        // NoteTurnStart write.
        owner = manager;
        notedTurn = -1;
        if (snap == null || snap.battle != BattleKey) return false;
        foreach (var b in manager.battlers.ToList())
        {
            var unit = snap.units.Find(u => u.key == BattleUnitId.KeyOf(b));
            if (unit == null) // 打断前已倒下
            {
                manager.battlers.Remove(b);
                // Actors keep their object at 0 HP; enemies are hidden.
                if (b.actorStat != null) b.actorStat.hp = 0;
                else b.gameObject.SetActive(false);
                continue;
            }
            if (b.actorStat != null) b.actorStat.hp = unit.hp;
            else
            {
                // Swaps the live affix buff for the saved one instead of adding a second.
                if (!string.IsNullOrEmpty(b.legendAffixId)) b.RemoveBuff(b.legendAffixId);
                b.legendLevel = unit.legendLevel;
                b.legendAffixId = unit.legendAffixId;
                if (!string.IsNullOrEmpty(b.legendAffixId)) b.AddBuffWithIntensity(b.legendAffixId, 1, 1);
                b.isLegendLevelUp = unit.mutated;
                // Recomputes max HP for the restored legend level before HP is set.
                b.GetEnemyHpMax();
                b.enemyHp = unit.hp;
            }
            if (b.tankStat != null) b.tankStat.sp = unit.sp;
        }
        BattleParam.exp = snap.exp;
        BattleParam.gold = snap.gold;
        BattleParam.getItems.Clear();
        // Only counts return; the legend flag and levels go back to defaults.
        foreach (var kv in snap.items) BattleParam.getItems[kv.Key] = new BattleParamGetItem(kv.Value, false, 0, 0);
        return true;
    }

    /// <summary>在大回合起点登记现场（同一回合只记一次）。</summary>
    internal static void NoteTurnStart(BattleManager manager)
    {
        // A new manager resets the turn guard so its first turn is always written.
        if (owner != manager)
        {
            owner = manager;
            notedTurn = -1;
        }
        if (notedTurn == manager.turnNum) return;
        notedTurn = manager.turnNum;
        // turn is turnNum-1, the turns already finished; at the start of turn 3 it records 2.
        var snap = new Snapshot { battle = BattleKey, turn = manager.turnNum - 1, exp = BattleParam.exp, gold = BattleParam.gold };
        foreach (var kv in BattleParam.getItems) snap.items[kv.Key] = kv.Value.num;
        // Units no longer in battlers are not saved, and TryApplyPending treats them as fallen.
        foreach (var b in manager.battlers)
            snap.units.Add(new Unit { key = BattleUnitId.KeyOf(b), hp = b.GetHp(), sp = b.tankStat?.sp ?? 0,
                legendLevel = b.legendLevel, legendAffixId = b.legendAffixId, mutated = b.isLegendLevelUp });
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(snap));
    }

    /// <summary>战斗结算了：现场作废。</summary>
    internal static void Clear()
    {
        // Releasing owner lets the next battle start with no claim on the file.
        owner = null;
        if (File.Exists(FilePath)) File.Delete(FilePath);
    }
}
