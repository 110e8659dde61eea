/// <summary>
/// Returns the description text for the given skill level.
/// </summary>
internal interface I_Description
{
    string GetDescription(int skillLevel);
}
