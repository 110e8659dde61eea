/*
 * Damage totals for the battle, keyed by attacker and held in a static dictionary; a new key
 * starts from 0.
 */
using System.Collections.Generic;

/// <summary>本场各出手方造成的伤害合计。</summary>
internal static class BattleDamageTally
{
    static readonly Dictionary<string, int> totals = new Dictionary<string, int>();

    internal static void Add(string who, int damage)
    {
        totals.TryGetValue(who, out int sum);
        totals[who] = sum + damage;
    }
}
