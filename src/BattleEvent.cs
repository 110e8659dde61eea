/*
 * One entry in the battle event log. ToLine writes every field into one pipe-separated line, using
 * invariant-culture numbers and escaped text. This way two machines produce the same line for the
 * same event.
 */
using System.Globalization;

/// <summary>战斗事件账的一条事件（struct：LastOrDefault 落空时读到的是空事件而不是 null）。</summary>
public struct BattleEvent
{
    internal BattleEventKind kind;
    internal int turn;
    internal string fromUnit;
    internal string toUnit;
    internal int value;
    internal int hpAfter;
    /// <summary>战车 SP；不在战车上为 null。</summary>
    internal int? armorAfter;
    internal bool isCrit;
    internal bool isShieldBroken;
    internal bool isPartBreak;
    internal int actionKind;
    internal string actionId;
    internal string note;

    /// <summary>一行文本（跨端校验用）：与区域设置无关，字段以 '|' 分隔，null 的 armorAfter 写 "-"。</summary>
    internal string ToLine()
    {
        CultureInfo inv = CultureInfo.InvariantCulture;
        // Thirteen fields in a fixed order; e.g. a crit of 12 with no armor, from a to b on turn
        // 2, with actionKind 0, actionId x and no note, reads Damage|2|a|b|12|30|-|1|0|0|0|x| when
        // hpAfter is 30.
        return kind.ToString()
            + "|" + turn.ToString(inv)
            + "|" + Esc(fromUnit)
            + "|" + Esc(toUnit)
            + "|" + value.ToString(inv)
            + "|" + hpAfter.ToString(inv)
            + "|" + (armorAfter.HasValue ? armorAfter.Value.ToString(inv) : "-")
            + "|" + (isCrit ? "1" : "0")
            + "|" + (isShieldBroken ? "1" : "0")
            + "|" + (isPartBreak ? "1" : "0")
            + "|" + actionKind.ToString(inv)
            + "|" + Esc(actionId)
            + "|" + Esc(note);
    }

    // 文本字段里的反斜杠、分隔符和换行转义掉，保证一行、可分列（null 写成空）。
    static string Esc(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        // Backslashes are escaped first so the ones added for '|' and line breaks are not doubled;
        // e.g. a|b becomes a\|b. Null and empty both write as nothing.
        return s.Replace("\\", "\\\\").Replace("|", "\\|").Replace("\n", "\\n").Replace("\r", "\\r");
    }
}
