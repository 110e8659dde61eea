/*
 * Asset holding a frame sprite, a button material and frame sprite, and a TextMeshPro font for one
 * interface.
 */
using TMPro;
using UnityEngine;

/// <summary>挂机界面资源（Resources/Prefab/HangupUiSkin）。</summary>
internal class HangupUiSkin : ScriptableObject
{
    public Sprite Frame;
    public Material ButtonMaterial;                                 // shader 需有 Vector 属性 _SpriteUVRect
    public Sprite ButtonFrame;
    public TMP_FontAsset Font;
}
