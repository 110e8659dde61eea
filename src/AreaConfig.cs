/*
 * Scene component listing the weighted enemy groups an encounter area can draw from.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>遇敌区域</summary>
internal class AreaConfig : MonoBehaviour
{
    public List<AreaEnemyConfig> enemyGroupList;
}
