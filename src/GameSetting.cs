/*
 * Session-wide settings held in static readonly fields, so they cannot change after the class
 * initialises. Every boolean switch here is false, LEGEND_LEVEL is 0, and the start position comes
 * from START_POS_X and START_POS_Y.
 */
using UnityEngine;

public class GameSetting {
	

	internal static readonly bool MUST_MEET_LEGEND = false;


	internal static readonly string LEGEND_AFFIX_ID = null;


	internal static readonly int LEGEND_LEVEL = 0;


	internal static readonly string LEGEND_DROP_ITEM = null;

	internal static readonly bool UNLOCK_INIT_DATA = false;//调试，解锁全部功能

	internal static readonly bool UNLOCK_ALL_TELEPORT = false;//开传送点

	internal static readonly bool MUST_BAOJI = false;//必暴击 战斗用

	internal static readonly bool LEGEND_SMITH_FLAG = false;//传奇强化
	

	internal static readonly bool WANTED_LIMIT_TALK_CANDYUAN = false;
	internal static readonly string START_POS_LOC = "主角家";

	internal static readonly float START_POS_X = -4.5f;

	internal static readonly float START_POS_Y = 1.5f;


	internal static readonly float STEP_ENEMY_M = 0.025f;
	
	internal static readonly float STEP_ENEMY_N = 0.05f;


	internal static readonly bool ZHOUMU_WANTED_LIMIT = false;
}
