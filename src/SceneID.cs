/// <summary>
/// Scene name strings; Game's value is lowercase, unlike the others.
/// </summary>
public class SceneID
{
	internal static readonly string Title = "Title";
	internal static readonly string Game = "game";
	internal static readonly string Battle = "Battle";
}
