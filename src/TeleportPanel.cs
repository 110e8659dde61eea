/*
 * Singleton panel that hides itself in Awake. While shown, it closes on the joystick B button and
 * unpauses the game.
 */
using UnityEngine;

/// <summary>传送界面；打开期间大地图不接受按键，摇杆 B 关闭并解除 isPause。</summary>
internal class TeleportPanel : MonoBehaviour
{
    static TeleportPanel instance;
    public static TeleportPanel GetInstance() { return instance; }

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
            // Open does not set isPause; only closing the panel clears it here.
            GameManager.GetInstance().isPause = false;
        }
    }

    internal void Open()
    {
        gameObject.SetActive(true);
    }
}
