/*
 * Asset holding a unit's walking sprites for each direction, plus one sprite for the defeated
 * state.
 */
using UnityEngine;

/// <summary>角色步行图：每个方向至少 4 帧，另有一张阵亡图。</summary>
internal class ActorAppearance : ScriptableObject
{
    public Sprite[] Up;
    public Sprite[] Down;
    public Sprite[] Left;
    public Sprite[] Right;
    public Sprite DeadWalk;
}
