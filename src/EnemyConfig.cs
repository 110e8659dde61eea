/*
 * Enemy stats and a drop table of item ids with rates, set on a prefab and read through
 * DataUtil.GetEnemyConfigForBattle.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>敌人配置（预制上的组件，同物体的 SpriteRenderer 为战斗图）。</summary>
public class EnemyConfig : MonoBehaviour
{
    public string id;
    public string enemyName;
    public int level;
    public int hpMax;
    public int atk;
    public int def;
    public int exp;
    public int gold;
    public List<EnemyDropEntry> getItemList;
}
