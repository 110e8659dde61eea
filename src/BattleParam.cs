/*
 * Holds static state shared between the map and the battle: what was met, its options, the rewards
 * so far and where the player stood before the fight.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>本场战斗的参数与战果（exp/gold/掉落），以及进战前玩家在地图上的位置。</summary>
internal static class BattleParam
{
    internal static GameObject encounterEnemyGroup;
    internal static GameObject enemyGroupPrefab;
    internal static string locId;
    internal static bool isBoss;
    internal static bool banEscape;
    /// <summary>主线独斗时唯一上场的角色 id。</summary>
    internal static string storySoloActorId;

    internal static int exp;
    internal static int gold;
    /// <summary>
    /// BattleSnapshotFeature saves only each entry's num under its key.
    /// </summary>
    internal static Dictionary<string, BattleParamGetItem> getItems = new Dictionary<string, BattleParamGetItem>();

    internal static string sceneId;
    internal static float posX;
    internal static float posY;

    /// <summary>
    /// Scene and coordinates are replaced together in one call.
    /// </summary>
    internal static void UpdatePos(string sceneId, float x, float y)
    {
        BattleParam.sceneId = sceneId;
        posX = x;
        posY = y;
    }
}
