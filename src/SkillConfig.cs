/*
 * Prefab component that holds a skill's display name and its attack range.
 */
using UnityEngine;

/// <summary>技能配置（预制上的组件，gameObject 上挂着动作脚本）。</summary>
internal class SkillConfig : MonoBehaviour
{
    public string skillName;
    public AttackRange range;
}
