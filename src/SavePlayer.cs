/*
 * Serializable save root. Its field initializers define a new game's defaults. Its methods are
 * small lookups and updates over the save's lists and dictionaries, which other code such as
 * PositionSync, ItemUtil and ItemInstanceIdNormalizer also edits directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 存档数据（BinaryFormatter 序列化）。引用型字段只能用 SaveManager.LocalWriteSnapshot 认得的类型。
/// </summary>
[Serializable]
public class SavePlayer
{
    public int saveVersion;
    public int gamePastMinutes;

    // 新档的队伍：主角一人（LoadList 用 "main1" 取主角名），1 级、血 60
    public List<ActorStat> actors = new List<ActorStat> { new ActorStat { id = "main1", level = 1, hp = 60 } };
    public List<TankStat> tanks = new List<TankStat>();
    public string qianyinTankId;                                    // 牵引中的战车

    public int gold;                                                // 金钱（战斗胜利入账）
    public List<ItemInstance> items = new List<ItemInstance>();     // 背包
    public List<ItemInstance> warehouseList = new List<ItemInstance>();

    public List<TaskInstance> tasks = new List<TaskInstance>();
    public List<TaskItemInstance> taskItems = new List<TaskItemInstance>();
    public List<WantedRecord> wantedRecords = new List<WantedRecord>();

    public Dictionary<string, int> eventDic = new Dictionary<string, int>();
    public Dictionary<string, int> renownDic = new Dictionary<string, int>();
    public Dictionary<string, string> nameDic = new Dictionary<string, string>();   // 角色改名

    public List<string> tujianItems = new List<string>();
    public List<string> tujianAffixs = new List<string>();

    public string penwuId;                                          // 生效中的喷雾（PropConstant.bidi/suodi）
    public int penwuNum;                                            // 喷雾剩余步数

    // 大地图位置（PositionSync 写入），新档为起始点
    public string locId = GameSetting.START_POS_LOC;
    public float posX = GameSetting.START_POS_X;
    public float posY = GameSetting.START_POS_Y;

    internal int GetEventStat(string key)
    {
        int value;
        // Absent keys read as 0, so an event that was never set needs no entry.
        return eventDic.TryGetValue(key, out value) ? value : 0;
    }

    internal void UpdateEventStat(string key, int value)
    {
        // Overwrites any existing value; there is no increment.
        eventDic[key] = value;
    }

    internal TankStat GetTankStatById(string tankId)
    {
        // Returns null when no tank has that id.
        return tanks.Find(t => t.id == tankId);
    }

    /// <summary>乘坐战车的队员数。</summary>
    internal int GetOnTankHumanNum()
    {
        // An actor counts when tankId is non-empty; null and empty tankId both count as not
        // riding.
        return actors.Count(a => !string.IsNullOrEmpty(a.tankId));
    }

    /// <summary>掉落率倍数（存档里没有加成掉率的东西时为 1）。</summary>
    internal float GetDropRateFix()
    {
        // Always 1 as written, so drop rates are never scaled here.
        return 1f;
    }

    /// <summary>登记图鉴：只动 tujianItems / tujianAffixs（掉落回执回滚只恢复这两项）。</summary>
    internal void OnTujianItem(ItemInstance item)
    {
        // Only appends, so both codex lists stay free of duplicates.
        if (!tujianItems.Contains(item.id))
        {
            tujianItems.Add(item.id);
        }
        // Items without an affix only register their id.
        if (!string.IsNullOrEmpty(item.affixId) && !tujianAffixs.Contains(item.affixId))
        {
            tujianAffixs.Add(item.affixId);
        }
    }
}
