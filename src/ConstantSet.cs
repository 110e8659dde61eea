/*
 * Shared constants for save limits, levels, animation timing and UI colours written as hex
 * strings.
 */
using UnityEngine;

public class ConstantSet {
	internal static readonly int SAVE_VERSION_LIMIT = 12;

	internal static readonly int MAX_ACTOR_LEVEL = 99;

	/// <summary>
	/// ConveyerAnim advances a sprite frame only once this many seconds of frame time have built
	/// up.
	/// </summary>
	public static readonly float deltaTime = 0.017f;

	public static readonly Color selectedRed = new Color(0.86f, 0.31f, 0.00f);

	public static readonly string TEXT_COLOR_GREEN_TANKSIDUATION = "#96F0B4";
	public static readonly string TEXT_COLOR_YELLOW_TANKSIDUATION = "#ffa000";
	public static readonly string TEXT_COLOR_RED_TANKSIDUATION = "#dc0000";
	public static readonly string TEXT_COLOR_GREEN_NAMEPAGE = "#a0e646";
	public static readonly string TEXT_COLOR_ZONE_OPEN = "#3DDC5A";
	public static readonly string TEXT_COLOR_ZONE_MAINTENANCE= "#8C8C8C";
	

	public static readonly int QUALITY_MAX_STAR = 10;
	/// <summary>
	/// The array has eleven entries, so indices 0 through QUALITY_MAX_STAR (10) are all valid.
	/// </summary>
	public static readonly string[] TEXT_COLOR_QUALITY = new string[] { "#FFFFFF", "#3DDC5A", "#3FA9FF", "#A855F7", "#FFC02E", "#FF7EB6", "#FF3FB4", "#FF8A00", "#00E5FF", "#C77DFF", "#FF4646" };

}
