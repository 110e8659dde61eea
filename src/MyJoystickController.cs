/*
 * Button references wired in the inspector. Other scripts poll them, as MenuPanel does with bBtn
 * through InputManager.
 */
using UnityEngine;

/// <summary>屏幕摇杆；方向键也在子物体 "Dire/Up" "Dire/Down" "Dire/Left" "Dire/Right" 上。</summary>
internal class MyJoystickController : MonoBehaviour
{
    public ButtonExtension arrowUpBtn;
    public ButtonExtension arrowDownBtn;
    public ButtonExtension arrowLeftBtn;
    public ButtonExtension arrowRightBtn;
    public ButtonExtension aBtn;
    public ButtonExtension bBtn;
    public ButtonExtension lBtn;
    public ButtonExtension rBtn;
}
