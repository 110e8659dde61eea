/*
 * Sends damage and miss float-text events to the hotfix layer as JSON, and keeps a single hit from
 * floating twice. Present runs when a hit is shown: it picks a float kind from the defender and
 * marks the DamageInput in a weak table. Commit and CommitMiss run when the hit is booked; they
 * emit only for hits that are not marked, and clear the mark otherwise. Both routes end in Emit or
 * EmitMiss, which check BattleTuning.ShowDamageFloat. Those then call Send, which adds the world
 * position and the tuning values and calls HotfixBridge.RequestEvent.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using HunterNet;
using HunterNet.WorldBoss;
using UnityEngine;

/// <summary>
/// 飘血事件（联机对战表现用）。
/// Present：命中表现时发飘字，并记下这条命中已飘过；
/// Commit / CommitMiss：入账时补发，已经 Present 过的命中不重复飘。
/// 飘字以 JSON 经 HotfixBridge.RequestEvent("damageFloat") 发给热更层。
/// </summary>
public static class BattleFloatEvent
{
    /// <summary>飘字的种类编码</summary>
    public static class Kind
    {
        public const int TankArmor = 0;
        public const int TankPart = 1;
        public const int ActorHp = 2;
        public const int Enemy = 3;
        public const int Miss = 4;
    }

    /// <summary>
    /// While an arena replay is shown, this is invoked with the defender in place of any float.
    /// </summary>
    internal static System.Action<Battler> ReplayImpact;
    private static bool _noHotfixLogged;
    private const float MissFloatSize = 0.062f;

    /// <summary>命中是否已经 Present 过</summary>
    private sealed class FloatState { public bool Presented; }

    /// <summary>
    /// The table is keyed by the DamageInput reference and does not keep a hit alive, so a mark
    /// goes away with its hit.
    /// </summary>
    private static readonly ConditionalWeakTable<DamageInput, FloatState>.CreateValueCallback MakeState = _ => new FloatState();
    private static readonly ConditionalWeakTable<DamageInput, FloatState> states = new ConditionalWeakTable<DamageInput, FloatState>();

    /// <summary>
    /// 命中表现时调用：复播中只触发 ReplayImpact；否则按单位类型挑种类发飘字。
    /// </summary>
    public static void Present(DamageInput hit)
    {
        if (hit == null || hit.defer == null) return;
        // Replay hits return here without being marked, so a later Commit for the same hit will
        // emit.
        if ((hit.bc?.arenaReplay ?? false) || BattleManager.IsArenaVisualReplay)
        {
            ReplayImpact?.Invoke(hit.defer);
            return;
        }

        //治疗不走这里
        if (hit.healTargetPending > 0 || hit.type == DamageType.Heal) return;
        if (WorldBossBattle.IsFixed(hit.defer) || hit.defer.GetComponent<WorldBossRemnant>() != null) return;
        FloatState st = states.GetValue(hit, MakeState);
        if (st.Presented) return;
        // The hit is marked before the miss and damage checks, so a zero-damage hit is also marked
        // and its Commit emits nothing.
        st.Presented = true;
        if (hit.isMiss) { EmitMiss(hit.defer); return; }
        if (hit.damage <= 0) return;
        int kind;
        // For tanks, damage above the tank's SP counts as a part hit: with SP 100, damage 120
        // gives TankPart and damage 80 gives TankArmor.
        if (hit.defer.tankStat != null)
            kind = hit.damage > hit.defer.tankStat.sp ? Kind.TankPart : Kind.TankArmor;
        else
            kind = (hit.defer.battlerTeam == BattlerTeam.Player || (BattleRules.LocalArena && hit.defer.UsesActorBattleRules))
                ? Kind.ActorHp : Kind.Enemy;
        Emit(hit.defer, hit.damage, kind, hit.isBaoji, hit.isSuperCritical);
    }

    /// <summary>
    /// 命中入账时调用：已 Present 过的不补，否则按调用方给的种类补发飘字。
    /// </summary>
    public static void Commit(DamageInput hit, int kind)
    {
        if (hit == null || hit.defer == null) return;
        //Present 已发过的命中，这里不补
        if (states.TryGetValue(hit, out FloatState st) && st.Presented) { st.Presented = false; return; }
        Emit(hit.defer, hit.damage, kind, hit.isBaoji, hit.isSuperCritical);
    }

    /// <summary>未命中入账时调用：已 Present 过的不补。</summary>
    public static void CommitMiss(DamageInput hit)
    {
        if (hit == null || hit.defer == null) return;
        if (states.TryGetValue(hit, out FloatState st) && st.Presented) { st.Presented = false; return; }
        EmitMiss(hit.defer);
    }

    /// <summary>
    /// 发一条飘字事件，位置取 target 的战斗模型位置。
    /// </summary>
    public static void Emit(Battler target, int dmg, int kind, bool crit)
    {
        Emit(target, dmg, kind, crit, false);
    }

    public static void Emit(Battler target, int dmg, int kind, bool crit, bool superCritical)
    {
        // Zero or negative damage never floats; misses go through EmitMiss instead.
        if (target == null || dmg <= 0) return;
        if (!BattleTuning.ShowDamageFloat) return;
        Send(target, dmg, kind, crit, BattleTuning.FloatSize, superCritical);
    }

    public static void EmitMiss(Battler target)
    {
        if (target == null) return;
        if (!BattleTuning.ShowDamageFloat) return;
        // Misses use their own fixed size rather than BattleTuning.FloatSize.
        Send(target, 0, Kind.Miss, false, MissFloatSize, false);
    }

    private static void Send(Battler target, int dmg, int kind, bool crit, float size, bool superCritical = false)
    {
        // Invariant culture keeps a dot as the decimal separator in every number, whatever the
        // device locale.
        CultureInfo inv = CultureInfo.InvariantCulture;
        Vector3 p = target.transform.position + DiamondTankPresentation.BattleModelOffset(target);
        string json = "{"
            + "\"dmg\":" + dmg + ","
            + "\"kind\":" + kind + ","
            + "\"crit\":" + (crit ? "true" : "false") + ","
            + "\"superCritical\":" + (superCritical ? "true" : "false") + ","
            + "\"x\":" + p.x.ToString("0.###", inv) + ","
            + "\"y\":" + p.y.ToString("0.###", inv) + ","
            + "\"z\":" + p.z.ToString("0.###", inv) + ","
            + "\"size\":" + (size).ToString("0.####", inv) + ","
            + "\"rise\":" + BattleTuning.FloatRise.ToString("0.###", inv) + ","
            + "\"dur\":" + BattleTuning.FloatDur.ToString("0.###", inv) + ","
            + "\"critScale\":" + BattleTuning.FloatCritScale.ToString("0.###", inv) + "}";
        try { HotfixBridge.RequestEvent("damageFloat", json); }
        catch (System.Exception e)
        {
            if (!_noHotfixLogged)
            {
                _noHotfixLogged = true;
                Debug.LogWarning("[BattleFloat] 发飘字事件失败（热更层没加载？）：" + e.Message);
            }
        }
    }
}
