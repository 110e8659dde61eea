/*
 * Turns three kinds of battle happening (a tank part's state, an on-screen tip and a round phase)
 * into hand-built JSON strings, and passes each one with a kind name to HotfixBridge.RequestEvent
 * through Send. Every string value goes through Esc before it is placed inside quotes, while
 * numbers and booleans are written bare. Send swallows any exception from the bridge. One flag is
 * shared by all three kinds, so only the first failure is ever logged.
 */
using System;
using System.Globalization;
using HunterNet;
using UnityEngine;

/// <summary>
/// 战斗要素的事件钩挂：战车部位状态 / 战斗提示 / 回合阶段，经 HotfixBridge.RequestEvent 发给热更层。
/// — JSON 结构：
///     battlePart : {tankId, tankName, partId, partName, isDipan, situation, broken, hp, hpMin, text}
///     battleTip  : {text, color, dur}
///     battlePhase: {phase, tag}
/// — 发送失败只记一次警告。
/// </summary>
public static class BattleEventHooks
{
    /// <summary>
    /// This kind is sent for every part-state event, whether or not the part is broken; the broken
    /// flag inside the JSON tells the two apart.
    /// </summary>
    public const string KindPartBroken = "partBroken";
    public const string KindBattleTip = "battleTip";
    public const string KindBattlePhase = "battlePhase";

    //热更层没加载别刷日志：只警告一次。
    private static bool _noHotfixLogged;

    /// <summary>
    /// 一个战车部件的状态。
    /// </summary>
    public static void EmitPartState(TankStat tankStat, TankEquipHideSp part)
    {
        if (tankStat == null || part == null) return;

        //底盘用 dipanId，其他部件用装备 id
        string partEquipId = "";
        string partDisplayName;
        // The chassis has no item instance, so its id comes from the tank and its display name is
        // fixed.
        if (part.isDipan)
        {
            partEquipId = tankStat.dipanId ?? "";
            partDisplayName = "底盘";
        }
        else
        {
            partEquipId = part.itemInstance != null ? (part.itemInstance.id ?? "") : "";
            //显示名查不到时用 id
            try { partDisplayName = StringUtil.GetNameById(partEquipId); }
            catch { partDisplayName = partEquipId; }
            if (string.IsNullOrEmpty(partDisplayName)) partDisplayName = partEquipId;
        }

        // Each lookup below keeps its default value if it throws, so a failing getter never stops
        // the event from being sent.
        string situation = "OK";
        try { situation = part.GetTankEquipSituation().ToString(); } catch { }

        // This compares text: only a situation whose ToString is exactly Broken sets the flag, and
        // the default OK leaves it false.
        bool broken = situation == "Broken";

        string tankName = "";
        try { tankName = StringUtil.GetTankName(tankStat.id); } catch { }

        string partMessage = "";
        try { partMessage = part.GetMsgStr(); } catch { }

        string json = "{"
            + "\"tankId\":\"" + Esc(tankStat.id) + "\","
            + "\"tankName\":\"" + Esc(tankName) + "\","
            + "\"partId\":\"" + Esc(partEquipId) + "\","
            + "\"partName\":\"" + Esc(partDisplayName) + "\","
            + "\"isDipan\":" + (part.isDipan ? "true" : "false") + ","
            + "\"situation\":\"" + Esc(situation) + "\","
            + "\"broken\":" + (broken ? "true" : "false") + ","
            + "\"hp\":" + part.tehp + ","
            + "\"hpMin\":" + part.tebroken + ","
            + "\"text\":\"" + Esc(partMessage) + "\""
            + "}";

        Send(KindPartBroken, json);
    }

    /// <summary>
    /// 战斗提示文字
    /// </summary>
    public static void EmitTip(string text, string colorHex = "", float dur = 1.6f)
    {
        // Null or empty text sends nothing.
        if (string.IsNullOrEmpty(text)) return;
        // dur is written in invariant culture with at most two decimals, so 1.6 stays 1.6 and 2.0
        // becomes 2, always with a dot.
        string json = "{"
            + "\"text\":\"" + Esc(text) + "\","
            + "\"color\":\"" + Esc(colorHex ?? "") + "\","
            + "\"dur\":" + dur.ToString("0.##", CultureInfo.InvariantCulture)
            + "}";
        Send(KindBattleTip, json);
    }

    /// <summary>
    /// 回合阶段（排序 / 结算）
    /// </summary>
    public static void EmitPhase(string phase, string tag = "")
    {
        // There is no empty check here; a null phase or tag is written as an empty string by Esc.
        string json = "{"
            + "\"phase\":\"" + Esc(phase) + "\","
            + "\"tag\":\"" + Esc(tag) + "\""
            + "}";
        Send(KindBattlePhase, json);
    }

    // ════════════════ 内部工具 ════════════════

    private static void Send(string kind, string json)
    {
        try { HotfixBridge.RequestEvent(kind, json); }
        catch (Exception e)
        {
            // Once the flag is set, later failures are silent, so only the first exception message
            // is logged.
            if (!_noHotfixLogged)
            {
                _noHotfixLogged = true;
                Debug.LogWarning("[BattleEvent] 发事件失败（热更层没加载？）：" + e.Message);
            }
        }
    }

    /// <summary>JSON 字符串转义：把字符串放到 JSON 双引号中之前先把 反斜杠/双引号/换行/回车/制表符 转义</summary>
    private static string Esc(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        // Backslash must be replaced first; doing it later would double the backslashes added for
        // quotes and control characters.
        return s.Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
    }
}
