/*
 * Stores one sprite array per facing: up, down, left and right.
 */
using UnityEngine;

/// <summary>底盘配置：大地图行走图，每个方向至少 4 帧。</summary>
internal class TankConfig : MonoBehaviour
{
    public Sprite[] spriteArrUp;
    public Sprite[] spriteArrDown;
    public Sprite[] spriteArrLeft;
    public Sprite[] spriteArrRight;
}
