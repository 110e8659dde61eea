/*
 * Drives the world map's auto-walk through the example host's button, dialog and joystick input.
 * It checks where the button appears, and how the duration dialog steps and clamps its value. It
 * checks the two-tile shuttle the walk takes from each start. It also checks the events that stop
 * the walk and how encounters are fought along the way. StartAt places the player facing a
 * direction and starts a walk. Walking reads the button label that StartAt stores in a static
 * field.
 */
using TMPro;
using UnityEngine;
using Xunit;

// On the example's map (enemy area: the column x = -7.5, y -3.5..3.5), pressed through the example's host.
public class AutoWalkTests
{
    static GameManager Game() { return GameManager.GetInstance(); }

    static PlayerContorlNew Player() { return Game().player.GetComponent<PlayerContorlNew>(); }

    /// <summary>
    /// Set by StartAt after the button refreshes. Walking reads it, and it is "停止" while a walk is
    /// running.
    /// </summary>
    static TextMeshProUGUI label;

    /// <summary>
    /// The duration dialog's value label, e.g. "15 分钟".
    /// </summary>
    static string Minutes() { return GameObject.Find("Minutes").GetComponent<TextMeshProUGUI>().text; }

    static bool Walking() { return label.text == "停止"; }

    // Stands at (x, y) facing that way, waits out the button's 0.2 s refresh, presses it and Start.
    static void StartAt(float x, float y, string facing)
    {
        // Stopping first keeps a walk from an earlier case from carrying over into the new start.
        Game().AutoWalk.Stop();
        Player().OnNewScene(new Vector3(x, y, 0));
        Player().directionRecord = facing;
        // At the default frame time of 1/60 s, 15 frames are 0.25 s, longer than the button's 0.2
        // s refresh.
        EngineLoop.Run(15);
        label = GameObject.Find("WorldAutoWalkButton").GetComponentInChildren<TextMeshProUGUI>();
        Host.Run("click WorldAutoWalkButton");
        Host.Run("click 开始");
        Assert.True(Walking());
    }

    [Fact]
    public void ButtonOnlyInTheEnemyArea_DialogStepsAndBounds_BCloses()
    {
        EngineLoop.Reset();
        Host.StartNewGame();
        EngineLoop.Run(15);
        Assert.Null(GameObject.Find("WorldAutoWalkButton"));        // the start tile has no encounters
        // Three steps left reach the enemy column, where the button appears.
        Host.Run("left 3");
        EngineLoop.Run(15);
        Assert.NotNull(GameObject.Find("WorldAutoWalkButton"));
        AsidePanel.GetInstance().Open("…", () => { }, () => AsidePanel.GetInstance().Close(), true);
        EngineLoop.Run(15);
        Assert.Null(GameObject.Find("WorldAutoWalkButton"));        // input blocked
        // Dismisses the dialog, after which the button is expected again.
        Host.Run("a");
        EngineLoop.Run(15);

        Host.Run("click WorldAutoWalkButton");
        // The dialog opens at 15 minutes, which is also the floor: pressing 减少 keeps it there.
        Assert.Equal("15 分钟", Minutes());
        Host.Run("click 减少");
        Assert.Equal("15 分钟", Minutes());
        foreach (string text in new[] { "30 分钟", "45 分钟", "1 小时", "2 小时" })
        {
            Host.Run("click 增加");
            Assert.Equal(text, Minutes());
        }
        // From 2 hours, ten presses reach 12 hours and the eleventh is clamped.
        for (int i = 0; i < 11; i++) Host.Run("click 增加");
        Assert.Equal("12 小时", Minutes());
        // Eleven presses down from 12 hours land on 1 hour. One more steps into the 15-minute
        // range, giving 45 minutes.
        for (int i = 0; i < 11; i++) Host.Run("click 减少");
        Assert.Equal("1 小时", Minutes());
        Host.Run("click 减少");
        Assert.Equal("45 分钟", Minutes());
        Host.Run("b");
        Assert.False(Game().AutoWalk.ChoosingDuration);
        EngineLoop.Run(15);
        Host.Run("click WorldAutoWalkButton");
        Host.Run("click 取消");
        Assert.False(Game().AutoWalk.ChoosingDuration);
        // Neither B nor 取消 started a walk: the player is still on the tile three steps left
        // reached.
        Assert.Equal(new Vector3(-7.5f, 1.5f, 0), Host.PlayerPosition());

        // Forcing an encounter starts a battle, during which the button is hidden.
        Game().OnStepForEnemy(Game().GetAreaConfigNow());
        EngineLoop.Run(15);
        Assert.Null(GameObject.Find("WorldAutoWalkButton"));        // in battle
    }

    [Theory]
    [InlineData(1.5f, "Up")]      // straight
    [InlineData(1.5f, "Left")]    // the west wall: right turn (Up)
    [InlineData(3.5f, "Left")]    // west and north walls: left turn (Down)
    [InlineData(3.5f, "Up")]      // north wall, east out of the area, west wall: back
    public void ShuttleGoesStraightRightLeftThenBack_BetweenTheTwoTiles(float y, string facing)
    {
        EngineLoop.Reset();
        Host.StartNewGame();
        StartAt(-7.5f, y, facing);
        Vector3 origin = new Vector3(-7.5f, y, 0);
        // The result is not asserted; the check that follows is what matters: the first move must
        // target y = 2.5.
        EngineLoop.RunUntil(() => Player().targetPosition != origin, 60);
        Assert.Equal(new Vector3(-7.5f, 2.5f, 0), Player().targetPosition);
        // The walk then returns to the start tile and keeps going.
        Assert.True(EngineLoop.RunUntil(() => Player().targetPosition == origin, 120));
        Assert.True(Walking());
    }

    [Fact]
    public void StopsOnArrow_AreaChange_TimeOut_LostConnection_Pause()
    {
        EngineLoop.Reset();
        Host.StartNewGame();
        StartAt(-7.5f, 1.5f, "Up");
        Host.Run("right 1");
        Assert.False(Walking());
        // The arrow press stops the walk and moves the player one tile right, from x = -7.5 to
        // -6.5.
        Assert.Equal(new Vector3(-6.5f, Host.PlayerPosition().y, 0), Host.PlayerPosition());

        StartAt(-7.5f, 1.5f, "Up");
        GameObject area = GameObject.Find("EnemyArea");
        // Deactivating the enemy area counts as leaving it, and the walk stops within 30 frames.
        area.SetActive(false);
        EngineLoop.Run(30);
        Assert.False(Walking());
        area.SetActive(true);

        StartAt(-7.5f, 1.5f, "Up");
        // A single step of 15 × 60 = 900 s uses up the walk's time. The finally restores 1/60 s
        // for the remaining steps.
        EngineLoop.FrameTime = 15 * 60;
        try { EngineLoop.Step(); }
        finally { EngineLoop.FrameTime = 1f / 60f; }
        Assert.False(Walking());

        SaveManager.OnlineMode = true;
        try
        {
            HunterNet.NetManager net = new GameObject("Net").AddComponent<HunterNet.NetManager>();
            net.Connected = true;
            StartAt(-7.5f, 1.5f, "Up");
            // The walk is only checked against the link in online mode. It was started while
            // connected and must stop once the manager is no longer connected and is reconnecting.
            net.Connected = false;                  // as its link-lost handler leaves it
            net.IsReconnecting = true;
            EngineLoop.Step();
            Assert.False(Walking());
        }
        finally { SaveManager.OnlineMode = false; }

        StartAt(-7.5f, 1.5f, "Up");
        EngineLoop.SendApplicationMessage("OnApplicationPause", true);
        Assert.False(Walking());
    }

    [Fact]
    public void FightsEncountersWithAStopButton_WalksOnAfterAWin_StopsOnADefeat()
    {
        EngineLoop.Reset();
        Host.StartNewGame();
        // A fixed seed makes the encounters and battle outcomes of this walk repeatable.
        Random.InitState(7);
        StartAt(-7.5f, 1.5f, "Up");
        Assert.True(EngineLoop.RunUntil(Game().BattleSceneBusy, 20000));
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HangupBattleStop") != null, 60));
        // The stop button is never pressed, so the battle plays out on its own.
        Assert.True(EngineLoop.RunUntil(() => !Game().BattleSceneBusy(), 20000));   // no input from here on
        Assert.True(BattleResult.IsWin);
        Assert.True(Walking());
        Vector3 at = Player().targetPosition;
        // After a win the walk resumes: the player moves on to a new target tile.
        Assert.True(EngineLoop.RunUntil(() => Player().targetPosition != at, 120));

        // With 1 hp the next battle is lost, and a defeat ends the walk.
        Player().actorStat.hp = 1;
        Assert.True(EngineLoop.RunUntil(Game().BattleSceneBusy, 20000));
        Assert.True(EngineLoop.RunUntil(() => !Game().BattleSceneBusy(), 20000));
        Assert.False(BattleResult.IsWin);
        Assert.False(Walking());
    }
}
