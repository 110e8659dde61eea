/*
 * Main-menu singleton that hides itself in Awake. Open records the cursor cell and shows the menu.
 * While the menu is shown, Update closes it on a B click.
 */
using UnityEngine;

/// <summary>主菜单；摇杆 B 关闭。</summary>
internal class MenuPanel : MonoBehaviour
{
    static MenuPanel instance;
    public static MenuPanel GetInstance() { return instance; }

    /// <summary>光标所在的菜单格</summary>
    internal Vector2Int cursor;
    /// <summary>直接打开的子界面所在的菜单格</summary>
    internal Vector2Int openUI;

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            gameObject.SetActive(false);
        }
    }

    internal void Open(Vector2Int index)
    {
        cursor = index;
        gameObject.SetActive(true);
    }

    internal void OnDirectlyToUI(Vector2Int index)
    {
        // Only records the cell; nothing here opens a sub-UI.
        openUI = index;
    }
}
