/*
 * Turns ids and numbers into display text: item, skill, then enemy names, chassis names for tanks,
 * letter suffixes, color tags and locale-free integers.
 */
using System;
using System.Globalization;

internal static class StringUtil
{
    /// <summary>道具 / 技能 / 敌人的显示名（按数据查）；查不到时为 id 本身。</summary>
    internal static string GetNameById(string id)
    {
        if (string.IsNullOrEmpty(id)) return "";
        // Items are tried before skills, and skills before enemies, so an id found in several
        // tables shows the item name. An entry with an empty name falls through to the next table.
        if (DataUtil.TryGetItemData(id, out ItemData item) && !string.IsNullOrEmpty(item.itemName)) return item.itemName;
        if (DataUtil.TryGetSkillConfig(id, out SkillConfig skill) && !string.IsNullOrEmpty(skill.skillName)) return skill.skillName;
        var enemy = DataUtil.GetEnemyConfigForBattle(id);
        if (enemy != null && !string.IsNullOrEmpty(enemy.enemyName)) return enemy.enemyName;
        return id;
    }

    /// <summary>战车名 = 所装底盘的名字。</summary>
    internal static string GetTankName(string tankId)
    {
        var tank = SaveManager.GetSavePlayer()?.GetTankStatById(tankId);
        // When there is no save or no such tank, the raw tank id is shown instead.
        return tank != null ? GetNameById(tank.dipanId) : tankId;
    }

    /// <summary>存档里这辆战车的底盘 id</summary>
    internal static string GetDipanIdByTankId(string tankId)
    {
        return SaveManager.GetSavePlayer().GetTankStatById(tankId).dipanId;
    }

    /// <summary>同 id 第 index 个敌人的后缀：0 = A，1 = B ……</summary>
    internal static string GetSortName(int index)
    {
        // Example: index 2 gives 'A' + 2 = 'C'.
        return ((char)('A' + index)).ToString();
    }

    internal static string GetColorTextGreenNamePage(string s)
    {
        return "<color=" + ConstantSet.TEXT_COLOR_GREEN_NAMEPAGE + ">" + s + "</color>";
    }

    internal static string FormatInt(int n)
    {
        // The invariant culture keeps digits and signs the same on any device locale.
        return n.ToString(CultureInfo.InvariantCulture);
    }
}
