/*
 * Serializable record of a skill's id, its kind and the number of uses left.
 */
using System;

[Serializable]
public class SkillInstance
{
    public string id;
    public SkillType type;
    public int useTimesLeft;
}
