using UnityEngine;

/// <summary>道具配置（预制上的组件，gameObject 上挂着动作脚本）。</summary>
internal class ItemData : MonoBehaviour
{
    public ItemType itemType;
    public string weaponAffixId;
}
