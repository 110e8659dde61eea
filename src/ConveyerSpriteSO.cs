/*
 * ScriptableObject asset holding the sprite frames of a conveyor animation.
 */
using UnityEngine;

/// <summary>传送带动画帧（至少 1 帧）。</summary>
public class ConveyerSpriteSO : ScriptableObject
{
    public Sprite[] spriteArr;
}
