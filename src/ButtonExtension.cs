/*
 * Latches pointer events sent by the host into flags. pressing follows down and up, while clicked
 * is set on click and cleared in LateUpdate, so any Update in that same frame can still read
 * IsClick.
 */
using UnityEngine;

/// <summary>摇杆按钮：记下事件系统（宿主）送来的按下 / 抬起 / 点击。</summary>
internal class ButtonExtension : MonoBehaviour
{
    bool pressing;
    bool clicked;

    public void OnPointerDown()
    {
        pressing = true;
    }

    public void OnPointerUp()
    {
        pressing = false;
    }

    public void OnPointerClick()
    {
        clicked = true;
    }

    /// <summary>按住中</summary>
    internal bool IsPressing()
    {
        return pressing;
    }

    /// <summary>点击之后的这一帧为 true</summary>
    internal bool IsClick()
    {
        return clicked;
    }

    // 这一帧所有 Update 都看过之后清掉
    void LateUpdate()
    {
        clicked = false;
    }
}
