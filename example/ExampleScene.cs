// The host's part: the game scene's objects, built in code as the engine's scene file would hold them;
// the Battle scene's objects are built by BattleScene.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class ExampleScene
{
    // The map "主角家": interior x -7.5..3.5, y -3.5..3.5 (cell centres), walled round.
    public static GameObject Crate;
    /// <summary>
    /// Crate, DoorClosed and Belt are set on each BuildMap and read by Host.Status to report the
    /// crate position, belt value and door state.
    /// </summary>
    public static GameObject DoorClosed;
    public static ConveyerControl Belt;

    // Every start comes here first: the engine starts as Unity's player does, its start-up hooks (the legacy profile
    // import) before the first scene and before any save is read.
    public static void Register()
    {
        // Boot runs before any builder is registered. SceneManager.LoadScene(SceneID.Game) later
        // calls BuildGame, and SceneID.Battle calls BattleScene.Build.
        EngineLoop.Boot();
        SceneManager.Register(SceneID.Game, BuildGame);
        SceneManager.Register(SceneID.Battle, BattleScene.Build);
    }

    static void BuildGame()
    {
        // WorldAutoWalk and BattleSettlementRecovery share the GameManager's object.
        GameObject game = new GameObject("GameManager");
        game.AddComponent<GameManager>();
        game.AddComponent<WorldAutoWalk>();
        game.AddComponent<BattleSettlementRecovery>();

        InputManager input = new GameObject("InputManager").AddComponent<InputManager>();
        // The four arrows sit under Dire and A, B, L, R sit directly under the joystick. Host.Run
        // reaches all eight through input.myJoystickController, assigned below.
        MyJoystickController joy = Child("MyJoystick", input.transform).AddComponent<MyJoystickController>();
        Transform dire = Child("Dire", joy.transform).transform;
        joy.arrowUpBtn = Child("Up", dire).AddComponent<ButtonExtension>();
        joy.arrowDownBtn = Child("Down", dire).AddComponent<ButtonExtension>();
        joy.arrowLeftBtn = Child("Left", dire).AddComponent<ButtonExtension>();
        joy.arrowRightBtn = Child("Right", dire).AddComponent<ButtonExtension>();
        joy.aBtn = Child("A", joy.transform).AddComponent<ButtonExtension>();
        joy.bBtn = Child("B", joy.transform).AddComponent<ButtonExtension>();
        joy.lBtn = Child("L", joy.transform).AddComponent<ButtonExtension>();
        joy.rBtn = Child("R", joy.transform).AddComponent<ButtonExtension>();
        input.myJoystickController = joy;

        GameObject se = new GameObject("AudioSEManager");
        se.AddComponent<AudioSource>();
        se.AddComponent<AudioSEManager>();

        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        GameObject aside = Child("AsidePanel", canvas.transform);
        // The narration panel carries a Button because Host.Tap invokes its onClick while the
        // panel is shown.
        aside.AddComponent<Button>();
        aside.AddComponent<AsidePanel>();
        Child("MenuPanel", canvas.transform).AddComponent<MenuPanel>();
        Child("TeleportPanel", canvas.transform).AddComponent<TeleportPanel>();
        Child("GnBtnPanel", canvas.transform);  // 功能按钮栏：挂机按钮由 WorldAutoWalk 自己放进来

        // The map is built after the managers and panels.
        BuildMap();
    }

    static void BuildMap()
    {
        GameObject map = new GameObject("主角家");
        map.AddComponent<GameSceneControl>();
        Transform root = map.transform;
        Tilemap floor = Child("Floor", root).AddComponent<Tilemap>();
        // There are 12 columns (x -8..3) and 8 rows (y -4..3), each with its own new Tile
        // instance.
        for (int x = -8; x <= 3; x++)
            for (int y = -4; y <= 3; y++)
                floor.SetTile(new Vector3Int(x, y, 0), ScriptableObject.CreateInstance<Tile>());

        int wall = LayerMask.NameToLayer("Wall");
        // Outer ring: the 14-wide rows centred at x -2 span x -9..5 at y ±4.5. The 8-high columns
        // at x -8.5 and 4.5 span y -4..4.
        Box("Wall", root, -2f, 4.5f, wall, false, 14, 1);
        Box("Wall", root, -2f, -4.5f, wall, false, 14, 1);
        Box("Wall", root, -8.5f, 0f, wall, false, 1, 8);
        Box("Wall", root, 4.5f, 0f, wall, false, 1, 8);
        Box("Wall", root, -4.5f, 2.5f, wall, false);
        // 东墙：门在 (1.5, 1.5)
        Box("Wall", root, 1.5f, -1.5f, wall, false, 1, 5);
        // The lower east segment spans y -4..1 and this one spans y 2..4. That leaves only the
        // cell y 1..2 at x 1.5, which DoorClosed fills.
        Box("Wall", root, 1.5f, 3f, wall, false, 1, 2);

        // The crate is a solid box, not a trigger, on the Event_MovePush layer.
        Crate = Box("Crate", root, -3.5f, 1.5f, LayerMask.NameToLayer("Event_MovePush"), false);
        Box("Npc", root, -3.5f, 2.5f, 7, false).AddComponent<NpcControl>().talk = "妈妈：出门小心，村外有野狗。";

        // 传送带：(-3.5..-0.5, -0.5) 向右走，开关在 (0.5, -1.5)，面朝上踩着它就改成向左
        GameObject belt = Child("Conveyer", root);
        Belt = belt.AddComponent<ConveyerControl>();
        // The belt starts at 1. The switch tile below carries -1, and Host.Status prints curValue.
        Belt.curValue = 1;
        ConveyerSpriteSO beltSprites = Resources.Load<ConveyerSpriteSO>("Data/ConveyerSprite/Belt");
        // The loop takes x -3.5, -2.5, -1.5 and -0.5: four trigger tiles, all pointing at the one
        // Belt control and sprite asset.
        for (float x = -3.5f; x <= -0.5f; x++)
        {
            GameObject tile = Box("Belt", belt.transform, x, -0.5f, LayerMask.NameToLayer("Conveyer"), true);
            tile.AddComponent<SpriteRenderer>();
            ConveyerAnim anim = tile.AddComponent<ConveyerAnim>();
            anim.openLeft = true;
            anim.openRight = true;
            anim.conveyerControl = Belt;
            anim.spriteSO = beltSprites;
            anim.conveyerType2 = ConveyerType.LeftRight;
        }
        Box("BeltSwitch", belt.transform, 0.5f, -1.5f, 0, true).AddComponent<ConveyerControlItem>().value = -1;

        // 门：开关在 (0.5, 2.5)，进一次开、再进一次关
        DoorClosed = Box("DoorClosed", root, 1.5f, 1.5f, wall, false);
        // The open door is an empty marker with no collider at the door cell. CloseDoorControl
        // switches between DoorObj0 (closed) and DoorObj1 (open).
        GameObject doorOpen = Child("DoorOpen", root);
        doorOpen.transform.position = new Vector3(1.5f, 1.5f, 0);
        CloseDoorControl door = Box("DoorSwitch", root, 0.5f, 2.5f, 0, true).AddComponent<CloseDoorControl>();
        door.DoorObj0 = new List<GameObject> { DoorClosed };
        door.DoorObj1 = new List<GameObject> { doorOpen };

        // The teleport target (-7.5, 3.5) is the top-left interior cell, which lies inside the
        // enemy area's column below.
        Box("Tp", root, 3.5f, 1.5f, 10, true).AddComponent<TpsiteControl>().targetPos = new Vector3(-7.5f, 3.5f, 0);
        EventControl sign = Box("Sign", root, 2.5f, 0.5f, 21, true).AddComponent<EventControl>();
        sign.text = "告示：村外的野狗已被赶走。";
        // The pair e_dogs = 1 that the sign records is the same pair the Dogs entry names as
        // hideEventId and hideEventValue.
        sign.eventId = "e_dogs";
        sign.eventValue = 1;

        // 遇敌区域：西边一列 (-7.5, -3.5..3.5)
        AreaConfig area = Box("EnemyArea", root, -7.5f, 0f, 15, true, 1, 8).AddComponent<AreaConfig>();
        area.enemyGroupList = new List<AreaEnemyConfig>
        {
            new AreaEnemyConfig { enemyGroup = Resources.Load<GameObject>("Prefab/EnemyGroup/Dogs"), weight = 3, hideEventId = "e_dogs", hideEventValue = 1 },
            new AreaEnemyConfig { enemyGroup = Resources.Load<GameObject>("Prefab/EnemyGroup/Ants"), weight = 1 },
        };
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // The false argument keeps the new child at zero local offset under its parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Sizes are in cells and default to one cell. Trigger boxes are stepped on; the others block.
    /// </summary>
    static GameObject Box(string name, Transform parent, float x, float y, int layer, bool trigger, float w = 1, float h = 1)
    {
        GameObject go = Child(name, parent);
        go.layer = layer;
        // The position is set in world space after parenting, so it does not depend on the
        // parent's offset.
        go.transform.position = new Vector3(x, y, 0);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.isTrigger = trigger;
        return go;
    }
}
