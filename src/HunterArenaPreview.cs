using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>本地竞技场（对战预演）</summary>
internal static class HunterArenaPreview
{
    /// <summary>正在竞技场对战中</summary>
    internal static bool InMatch;
    /// <summary>联网对战</summary>
    internal static bool InOnlineMatch;
    /// <summary>由引擎探针驱动（不开指令菜单）</summary>
    internal static bool UsesEngineProbe;
    /// <summary>自动化检查：双方指令自动排好</summary>
    internal static bool AutomateCommandsForCheck;
    /// <summary>true = 不存档</summary>
    internal static bool SkipSave;

    internal static T LoadEditorAsset<T>(string path) where T : UnityEngine.Object
    {
        throw new NotImplementedException();
    }

    internal static void CheckDamageNumber(Battler target, int amount, TextMeshProUGUI text)
    {
        throw new NotImplementedException();
    }

    /// <summary>按比分结束对战</summary>
    internal static void End(BattleManager manager, int playerScore, int enemyScore)
    {
        throw new NotImplementedException();
    }

    internal static void OpenOnlineFirstRound(BattleManager manager)
    {
        throw new NotImplementedException();
    }

    /// <summary>为 command 选目标；可同步或稍后回调 onResolved，不能不回调</summary>
    internal static void ResolveTargets(BattleManager manager, BattleCommand command, Action<List<Battler>> onResolved, Action onCancel)
    {
        throw new NotImplementedException();
    }

    internal static void RecordHit(Battler defer, int damage)
    {
        throw new NotImplementedException();
    }
}
