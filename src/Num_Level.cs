/*
 * Number arrays for skill descriptions, one per level.
 */
using System;
using UnityEngine;

/// <summary>技能描述里的数值，按技能等级各一组（levels[0] 是 1 级的），挂在技能预制上。</summary>
internal class Num_Level : MonoBehaviour, I_Number
{
    [Serializable]
    public class Numbers
    {
        public int[] n;
    }

    public Numbers[] levels;

    public int[] GetNumber(int skillLevel)
    {
        // Level 1 reads levels[0]. Level 0, or a level above levels.Length, throws.
        return levels[skillLevel - 1].n;
    }
}
