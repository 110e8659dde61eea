/*
 * Serializable entry that pairs an enemy-group prefab with its pick weight and an event condition
 * that hides it.
 */
using System;
using UnityEngine;

/// <summary>区域里的一种敌群及其权重；hideEventId 的事件值等于 hideEventValue 时不再出现。</summary>
[Serializable]
internal class AreaEnemyConfig
{
    public GameObject enemyGroup;
    public int weight;
    public string hideEventId;
    public int hideEventValue;
}
