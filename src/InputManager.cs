/*
 * Scene singleton. Awake stores the latest instance so that other scripts reach the joystick
 * through GetInstance.
 */
using UnityEngine;

internal class InputManager : MonoBehaviour
{
    static InputManager instance;
    public static InputManager GetInstance() { return instance; }

    public MyJoystickController myJoystickController;

    void Awake()
    {
        instance = this;
    }
}
