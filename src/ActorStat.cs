/*
 * Serializable saved state of one unit: level, accumulated experience, current HP, optional
 * vehicle id, skills and equipped items.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ActorStat
{
    public string id;
    public int level;
    public int exp;                                                 // 累计经验
    public int hp;
    public string tankId;                                           // 空 = 步行
    public List<SkillInstance> skills = new List<SkillInstance>();
    public ItemInstance[] equiped;
}
