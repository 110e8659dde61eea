/*
 * Builds unit keys that match on every machine; InvariantCulture keeps the digits plain, and a
 * null battler gives "".
 */
using System.Globalization;

/// <summary>跨端一致的单位键：我方 "p" + 上场位，敌方 "e" + 到达序（如 "p0"、"e3"）。</summary>
internal static class BattleUnitId
{
    internal static string KeyOf(Battler b)
    {
        if (b == null) return "";
        return b.battlerTeam == BattlerTeam.Player
            ? "p" + b.slotIndex.ToString(CultureInfo.InvariantCulture)
            : "e" + b.battleSeq.ToString(CultureInfo.InvariantCulture);
    }
}
