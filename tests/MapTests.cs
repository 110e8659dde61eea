using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// On the example's map, pressed through the example's host as a player would.
public class MapTests
{
    static GameManager Game() { return GameManager.GetInstance(); }

    static PlayerContorlNew Player() { return Game().player.GetComponent<PlayerContorlNew>(); }

    static void NewGame()
    {
        EngineLoop.Reset();
        Host.StartNewGame();
    }

    static void PlaceAt(float x, float y)
    {
        Player().OnNewScene(new Vector3(x, y, 0));
        EngineLoop.Step();
    }

    // Unity's == on vectors: the walk stops within 1e-5 of a cell centre.
    static void AssertNear(float x, float y, Vector3 actual)
    {
        Assert.True(new Vector3(x, y, 0) == actual, "expected (" + x + ", " + y + "), at " + actual);
    }

    static void AssertAt(float x, float y)
    {
        AssertNear(x, y, Host.PlayerPosition());
    }

    [Fact]
    public void PartyWalksIsBlockedAndPushesTheCrateUntilItJams()
    {
        EngineLoop.Reset();
        ExampleScene.Register();
        SaveManager.New(0);
        SaveManager.GetSavePlayer().actors = new List<ActorStat>
        {
            new ActorStat { id = "main1", level = 1, hp = 60 },
            new ActorStat { id = "main2", level = 1, hp = 50 },
        };
        SceneManager.LoadScene(SceneID.Game);
        EngineLoop.RunUntil(() => Game().player != null);
        Transform follower = GameObject.Find("Follower_main2").transform;
        AssertAt(GameSetting.START_POS_X, GameSetting.START_POS_Y);

        Host.Run("up 1");                       // the wall above the start
        AssertAt(-4.5f, 1.5f);
        Assert.Equal("Up", Host.Facing());

        Host.Run("right 1");                    // pushes the crate one cell
        AssertAt(-3.5f, 1.5f);
        AssertNear(-2.5f, 1.5f, ExampleScene.Crate.transform.position);
        AssertNear(-4.5f, 1.5f, follower.position);

        Host.Run("right 5");                    // the crate jams against the closed door at (1.5, 1.5)
        AssertAt(-0.5f, 1.5f);
        AssertNear(0.5f, 1.5f, ExampleScene.Crate.transform.position);
        AssertNear(-1.5f, 1.5f, follower.position);
    }

    [Fact]
    public void ATankNeedsAWorkingEngine_AtATownTankWallAllGetOff_AOnTheParkedTankReboards()
    {
        NewGame();
        SavePlayer save = SaveManager.GetSavePlayer();
        ItemInstance engine = new ItemInstance { id = "engine", num = 1, tankSituation = TankEquipSituation.Broken };
        save.tanks.Add(new TankStat { id = "t1", dipanId = "test_dipan", engine = new[] { engine } });
        save.actors[0].tankId = "t1";
        TankConfig look = new GameObject("test_dipan").AddComponent<TankConfig>();
        look.spriteArrUp = look.spriteArrDown = look.spriteArrLeft = look.spriteArrRight = new Sprite[4];
        DataUtil.tankConfigDic["test_dipan"] = look;
        Game().gameSceneRoot.GetComponent<GameSceneControl>().townId = "town";
        GameObject wall = new GameObject("TankWall");
        wall.layer = LayerMask.NameToLayer("TankWall");
        wall.transform.position = new Vector3(-5.5f, 1.5f, 0);
        wall.AddComponent<BoxCollider2D>().isTrigger = true;
        try
        {
            Host.Run("down 1");
            AssertAt(-4.5f, 1.5f);              // broken engine: no move
            engine.tankSituation = TankEquipSituation.OK;
            Host.Run("left 1");                 // at the tank wall everyone gets off; still holding left, they walk through on foot
            AssertAt(-5.5f, 1.5f);
            Assert.Null(save.actors[0].tankId);
            AssertNear(-4.5f, 1.5f, GameObject.Find("StopTank").transform.position);
            Host.Run("right 1");
            Host.Run("a");                      // A on the parked tank
            Assert.Equal("t1", save.actors[0].tankId);
            Assert.Null(GameObject.Find("StopTank"));
        }
        finally
        {
            DataUtil.tankConfigDic.Remove("test_dipan");
        }
    }

    [Fact]
    public void StepTriggers_EventHidesAGroup_TeleportLands_SprayDoublesTheEncounterWeight()
    {
        NewGame();
        SavePlayer save = SaveManager.GetSavePlayer();
        PlaceAt(2.5f, 1.5f);
        Host.Run("down 1");                     // onto the notice: an event that runs by itself
        Assert.Equal("告示：村外的野狗已被赶走。", AsidePanel.GetInstance().text);
        Host.Run("a");
        Assert.False(Game().WorldInputBlocked);
        Assert.Equal(1, save.GetEventStat("e_dogs"));

        Host.Run("up 1");
        GameObject gone = new GameObject("Gone");   // another trigger under the player, destroyed as the step onto the teleport ends
        gone.transform.position = new Vector3(3f, 1.5f, 0);
        gone.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
        gone.GetComponent<BoxCollider2D>().isTrigger = true;
        EngineLoop.Step();
        ButtonExtension right = InputManager.GetInstance().myJoystickController.arrowRightBtn;
        right.OnPointerDown();
        EngineLoop.RunUntil(() => Host.PlayerPosition() == new Vector3(3.5f, 1.5f, 0));
        right.OnPointerUp();
        Object.Destroy(gone);
        EngineLoop.Run(2);
        AssertAt(-7.5f, 3.5f);

        save.penwuId = PropConstant.suodi;
        save.penwuNum = 99;
        Random.InitState(7);
        for (int i = 0; i < 10 && !Game().BattleSceneBusy(); i++)
        {
            Host.Run(i % 2 == 0 ? "down 7" : "up 7");
        }
        Assert.True(Game().BattleSceneBusy());
        // One charge a step; doubled weight 0.05..0.1 a step reaches 1 in 10..21 steps (20..41 without).
        Assert.InRange(99 - save.penwuNum, 10, 21);
        Assert.Equal("Ants", BattleParam.enemyGroupPrefab.name);   // the dogs' hide event is reached
        Assert.Equal("主角家", BattleParam.locId);
        Assert.Equal(Host.PlayerPosition().y, BattleParam.posY);
        Assert.False(BattleResult.Ended);

        Vector3 at = Host.PlayerPosition();
        Host.Run("down 1");                     // no walking while the battle scene is there
        AssertNear(at.x, at.y, Host.PlayerPosition());
    }

    [Fact]
    public void ATalksToTheNpc_LOpensTheMenu_RNeedsATankWithAFax()
    {
        NewGame();
        Host.Run("right 1");
        Host.Run("up 1");                       // facing the NPC
        Host.Run("a");
        Assert.Equal("妈妈：出门小心，村外有野狗。", AsidePanel.GetInstance().text);
        Assert.True(Game().WorldInputBlocked);
        Host.Run("down 1");                     // the narration holds the joystick
        AssertAt(-3.5f, 1.5f);
        Host.Run("a");
        Assert.False(Game().WorldInputBlocked);

        Host.Run("l");
        Assert.True(MenuPanel.GetInstance().gameObject.activeSelf);
        Assert.Equal(new Vector2Int(1, 3), MenuPanel.GetInstance().openUI);
        Host.Run("b");
        Assert.False(MenuPanel.GetInstance().gameObject.activeSelf);

        Host.Run("r");
        Assert.Equal("没有乘坐战车,\n无法使用传真！", AsidePanel.GetInstance().text);
        Assert.True(Game().isPause);
        Host.Run("a");
        Assert.False(Game().isPause);

        SavePlayer save = SaveManager.GetSavePlayer();
        save.tanks.Add(new TankStat { id = "t1", dipanId = "d1", items = { new ItemInstance { id = "tt_0001", num = 1 } } });
        save.actors[0].tankId = "t1";
        Host.Run("r");
        Assert.True(TeleportPanel.GetInstance().gameObject.activeSelf);
        Assert.True(Game().isPause);
        Host.Run("b");
        Assert.False(TeleportPanel.GetInstance().gameObject.activeSelf);
        Assert.False(Game().isPause);
    }

    [Fact]
    public void BeltCarriesThePlayerAndItsSwitchTurnsIt()
    {
        NewGame();
        PlaceAt(-2.5f, 0.5f);
        Host.Run("down 1");                     // a left-right belt is closed on its top side
        AssertAt(-2.5f, 0.5f);

        PlaceAt(-4.5f, -0.5f);
        Host.Run("right 1");                    // one step on, the belt does the rest
        AssertAt(0.5f, -0.5f);
        Host.Run("down 1");                     // onto the switch facing down: nothing
        Assert.Equal(1, ExampleScene.Belt.curValue);
        Host.Run("up 1");                       // facing up on the switch turns the belt
        Assert.Equal(-1, ExampleScene.Belt.curValue);
        Host.Run("left 1");
        AssertAt(-4.5f, -0.5f);
        Assert.True(Player().canOperate);
        Host.Run("right 5");                    // walked off against the belt: plain floor at the normal speed again
        AssertAt(0.5f, -0.5f);
        Assert.Equal(Player().moveSpeedOrigin, Player().moveSpeed);
    }

    [Fact]
    public void EachEntryOnTheSwitchTogglesTheDoor()
    {
        NewGame();
        PlaceAt(0.5f, 1.5f);
        Host.Run("right 1");
        AssertAt(0.5f, 1.5f);                   // closed
        Host.Run("up 1");
        Assert.False(ExampleScene.DoorClosed.activeSelf);
        Host.Run("down 1");
        Host.Run("right 1");
        AssertAt(1.5f, 1.5f);                   // through the open door
        Host.Run("left 1");
        Host.Run("up 1");
        Assert.True(ExampleScene.DoorClosed.activeSelf);
    }
}
