/*
 * Checks town walkability against the painted ground tiles.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

internal class YierTownMap : MonoBehaviour
{
    /// <summary>城镇里可走的地面（画了地砖的格子）</summary>
    public Tilemap ground;

    /// <summary>世界坐标处的城镇地面能否行走</summary>
    internal bool IsWalkableWorld(Vector3 position)
    {
        Vector3Int cell = ground.WorldToCell(position);
        // Zeroing z looks the cell up on the z 0 layer, whatever the depth of the position.
        cell.z = 0;
        return ground.HasTile(cell);
    }
}
