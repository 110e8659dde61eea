using UnityEngine;

/// <summary>道具配置（预制上的组件，gameObject 上挂着动作脚本）。</summary>
internal class ItemData : MonoBehaviour
{
    public ItemType itemType;
    public string weaponAffixId;
    public string itemName;
    /// <summary>装备等级；0 = 不是装备（不进传说掉落）。</summary>
    public int level;
    /// <summary>武器/炮弹的攻击力，药剂的回复量。</summary>
    public int atk;
    /// <summary>底盘的装甲上限。</summary>
    public int def;
    /// <summary>一次使用打几下（0 当 1）。</summary>
    public int times;
    public AttackRange range;
    /// <summary>战车武器的弹药上限（0 = 不用弹药）。</summary>
    public int ammoMax;
}
