/*
 * Pulls its object back inside an orthographic camera's view with a small margin.
 */
using UnityEngine;

/// <summary>雷暴战车：贴住战斗视框。</summary>
internal class ThunderBattleFrame : MonoBehaviour
{
    // 离视框边缘留的余量（视口比例）
    const float Margin = 0.05f;

    /// <summary>战车出了视框就拉回框内（正交相机：视框高 2*size、宽 2*size*aspect）。</summary>
    internal void KeepInFrame(Camera camera)
    {
        if (camera == null) return;
        Vector3 view = camera.WorldToViewportPoint(transform.position);
        float x = Mathf.Clamp(view.x, Margin, 1f - Margin);
        float y = Mathf.Clamp(view.y, Margin, 1f - Margin);
        Vector3 position = transform.position;
        // Example: size 5, aspect 1.6 and view.x 1.2 clamped to 0.95 move x by -0.25 * 2 * 5 * 1.6
        // = -4 world units.
        position.x += (x - view.x) * 2f * camera.orthographicSize * camera.aspect;
        position.y += (y - view.y) * 2f * camera.orthographicSize;
        transform.position = position;
    }
}
