/*
 * Copies the player's map scene id and x, y position into the save; z is dropped.
 */
using UnityEngine;

internal static class PositionSync
{
    /// <summary>把当前大地图位置写进存档（locId/posX/posY）。</summary>
    internal static void Apply(SavePlayer sp)
    {
        GameManager gm = GameManager.GetInstance();
        Vector3 pos = gm.player.transform.position;
        sp.locId = gm.activeGameSceneId;
        sp.posX = pos.x;
        sp.posY = pos.y;
    }
}
