/// <summary>
/// Marks whether a skill belongs to a human or to a tank.
/// </summary>
public enum SkillType
{
    Human,
    Tank,
}
