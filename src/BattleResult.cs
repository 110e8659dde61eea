/*
 * Keeps the outcome of the current battle in static state. MarkStart resets it under a tag. Fill
 * records win and alive at battle end and takes exp, gold and drops from BattleParam.
 * OverrideFromServer replaces exp, gold and non-empty drops with server values, and a later Fill
 * keeps them. PeekJson renders the state as a JSON string, and ConsumeJson also clears Ended and
 * Tag so an ended result is handed out once.
 */
using System.Text;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

public static class BattleResult
{
    public static string Tag { get; private set; }
    public static bool Ended { get; private set; }
    public static bool IsWin { get; private set; }
    public static bool IsAlive { get; private set; }
    public static int Exp { get; private set; }
    public static int Gold { get; private set; }
    public static string DropsText { get; private set; } = "";

    // ===== 服务端结算（反作弊）=====
    private static bool _fromServer;

    public static void MarkStart(string tag)
    {
        // A null tag is stored as an empty string.
        Tag = tag ?? "";
        _fromServer = false;
        Ended = false;
        IsWin = false;
        IsAlive = true;
        Exp = 0;
        Gold = 0;
        DropsText = "";
    }

    public static void Fill(bool isAlive, bool isWin)
    {
        Ended = true;
        IsAlive = isAlive;
        IsWin = isWin;
        // 仅在尚未被服务端结算覆盖时，才使用客户端本地推算值（离线/兜底）。
        if (!_fromServer)
        {
            Exp = BattleParam.exp;
            Gold = BattleParam.gold;
        }
        // Server drops stand; an empty one keeps the local drops, as OverrideFromServer says.
        if (!_fromServer || string.IsNullOrEmpty(DropsText)) DropsText = BuildDropsText();
        Debug.Log("[BattleResult] 本场结束 tag=" + Tag
                  + " 胜=" + isWin + " 存活=" + isAlive
                  + " exp=" + Exp + " gold=" + Gold
                  + " 掉落=" + (string.IsNullOrEmpty(DropsText) ? "无" : DropsText));
    }

    /// <summary>服务端 SETTLE_RESULT 到达后覆盖金/经验 + 掉落（权威）。</summary>
    public static void OverrideFromServer(int exp, int gold, string dropsText)
    {
        _fromServer = true;
        Exp = exp > 0 ? exp : 0;
        Gold = gold > 0 ? gold : 0;
        // A null or empty server list leaves DropsText unchanged, so drops already built locally
        // stay.
        if (!string.IsNullOrEmpty(dropsText)) DropsText = dropsText;
        Debug.Log("[BattleResult] 已按**服务端结算**改写本场结果：exp=" + Exp + " gold=" + Gold
                  + " 掉落=" + (string.IsNullOrEmpty(DropsText) ? "无" : DropsText));
    }

    /// <summary>
    /// Joins "key,num" pairs with "|"; for example keys 101 (num 3) and 205 (num 1) give
    /// "101,3|205,1". Null values are skipped, and any exception gives "".
    /// </summary>
    private static string BuildDropsText()
    {
        try
        {
            if (BattleParam.getItems == null || BattleParam.getItems.Count == 0) return "";
            StringBuilder sb = new StringBuilder();
            foreach (var kv in BattleParam.getItems)
            {
                if (kv.Value == null) continue;
                if (sb.Length > 0) sb.Append("|");
                sb.Append(kv.Key).Append(",").Append(kv.Value.num);
            }
            return sb.ToString();
        }
        catch { return ""; }
    }

    public static string PeekJson()
    {
        return "{\"ended\":" + (Ended ? "true" : "false") + ",\"tag\":\"" + Esc(Tag) + "\""
               + ",\"isWin\":" + (IsWin ? "true" : "false")
               + ",\"isAlive\":" + (IsAlive ? "true" : "false")
               + ",\"exp\":" + Exp + ",\"gold\":" + Gold
               + ",\"drops\":\"" + Esc(DropsText) + "\"}";
    }

    public static string ConsumeJson()
    {
        string s = PeekJson();
        // After the first call Ended is false and Tag is empty, so later calls report
        // "ended":false while exp, gold and drops stay until MarkStart.
        if (Ended)
        {
            Ended = false;
            Tag = "";
        }
        return s;
    }

    private static string Esc(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        // Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        // not doubled again; for example 5"x becomes 5\"x.
        return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
