// The host's part: presses the joystick as the event system would, one command at a time, and reports the map.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    // A new game on the example's map: the title menu's New, then the game scene.
    public static void StartNewGame()
    {
        ExampleScene.Register();
        SaveManager.New(0);
        SceneManager.LoadScene(SceneID.Game);
        EngineLoop.RunUntil(() => GameManager.GetInstance().player != null);
    }

    // "up 3" holds an arrow for 3 steps; "a", "b", "l", "r" tap a button; "wait 30" runs 30 frames;
    // "click WorldAutoWalkButton" clicks the on-screen button of that name (the hang-up dialog's: 增加, 减少, 开始, 取消).
    public static void Run(string command)
    {
        string[] parts = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int n = parts.Length > 1 && int.TryParse(parts[1], out int k) ? k : 1;
        MyJoystickController joy = InputManager.GetInstance().myJoystickController;
        switch (parts[0])
        {
            case "up": Hold(joy.arrowUpBtn, n); break;
            case "down": Hold(joy.arrowDownBtn, n); break;
            case "left": Hold(joy.arrowLeftBtn, n); break;
            case "right": Hold(joy.arrowRightBtn, n); break;
            case "a": Tap(joy.aBtn); break;
            case "b": Tap(joy.bBtn); break;
            case "l": Tap(joy.lBtn); break;
            case "r": Tap(joy.rBtn); break;
            case "wait": EngineLoop.Run(n); break;
            case "click": GameObject.Find(parts[1])?.GetComponent<Button>().onClick.Invoke(); EngineLoop.Run(2); break;
            default: Console.WriteLine("unknown command: " + command); break;
        }
    }

    // Holds the arrow until n moves have started (or none starts in 20 frames of standing still), then lets go, lets the
    // game see the release and waits until the player stands still.
    static void Hold(ButtonExtension arrow, int steps)
    {
        PlayerContorlNew player = Player();
        bool Still() => !player.isMovingFlag && player.transform.position == player.targetPosition;
        arrow.OnPointerDown();
        for (int started = 0, idle = 0; started < steps && idle < 20; )
        {
            Vector3 target = player.targetPosition;
            EngineLoop.Step();
            if (player.targetPosition != target) { started++; idle = 0; } else if (Still()) idle++;
        }
        arrow.OnPointerUp();
        EngineLoop.Step();
        EngineLoop.RunUntil(Still, 600);
    }

    // A tap lands on the narration box when it covers the screen, else on the button.
    static void Tap(ButtonExtension button)
    {
        AsidePanel aside = AsidePanel.GetInstance();
        if (aside.gameObject.activeInHierarchy)
        {
            aside.GetComponent<Button>().onClick.Invoke();
        }
        else
        {
            button.OnPointerDown();
            button.OnPointerUp();
            button.OnPointerClick();
        }
        EngineLoop.Run(2);
    }

    public static Vector3 PlayerPosition() { return Player().transform.position; }

    public static string Facing() { return Player().directionRecord; }

    static PlayerContorlNew Player() { return GameManager.GetInstance().player.GetComponent<PlayerContorlNew>(); }

    public static string Status()
    {
        string s = "pos " + Pos(PlayerPosition()) + " " + Facing()
            + " | crate " + Pos(ExampleScene.Crate.transform.position)
            + " belt " + ExampleScene.Belt.curValue
            + " door " + (ExampleScene.DoorClosed.activeSelf ? "closed" : "open");
        if (AsidePanel.GetInstance().gameObject.activeInHierarchy) s += " | 旁白：" + AsidePanel.GetInstance().text;
        if (MenuPanel.GetInstance().gameObject.activeInHierarchy) s += " | 菜单 " + MenuPanel.GetInstance().openUI;
        if (TeleportPanel.GetInstance().gameObject.activeInHierarchy) s += " | 传送界面";
        if (GameManager.GetInstance().BattleSceneBusy()) s += " | 战斗中";
        GameObject hangup = GameObject.Find("WorldAutoWalkButton"), minutes = GameObject.Find("Minutes");
        if (hangup != null) s += " | 按钮 " + hangup.GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        if (minutes != null) s += " | 挂机时长 " + minutes.GetComponent<TMPro.TextMeshProUGUI>().text;
        return s;
    }

    static string Pos(Vector3 p)
    {
        return "(" + p.x.ToString("0.0", CultureInfo.InvariantCulture) + ", " + p.y.ToString("0.0", CultureInfo.InvariantCulture) + ")";
    }
}
