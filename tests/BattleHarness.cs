using System;
using System.Collections.Generic;
using System.IO;
using HunterNet;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The host's part for a battle test: joystick, sound and the Battle scene's builder on a temporary
/// data folder; plays a battle through the joystick with the log kept.</summary>
public abstract class BattleHarness : IDisposable
{
    protected readonly List<(string text, LogType type)> log = new List<(string, LogType)>();
    /// <summary>The battle's messages ([BattleMsg] lines).</summary>
    protected readonly List<string> msgs = new List<string>();
    private protected MyJoystickController joy;

    protected BattleHarness()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "battle-tests-" + Guid.NewGuid().ToString("N"));
        Application.logMessageReceived += OnLog;
        UnityEngine.Random.InitState(7);
        SaveManager.New(0);
        BattleParam.banEscape = false;
        Boot();
    }

    /// <summary>The host's persistent part: joystick, sound, and the Battle scene's builder.</summary>
    protected void Boot()
    {
        SceneManager.Register(SceneID.Battle, BattleScene.Build);
        var input = new GameObject("InputManager").AddComponent<InputManager>();
        joy = new GameObject("Joystick").AddComponent<MyJoystickController>();
        joy.arrowUpBtn = new GameObject("Up").AddComponent<ButtonExtension>();
        joy.arrowDownBtn = new GameObject("Down").AddComponent<ButtonExtension>();
        joy.arrowLeftBtn = new GameObject("Left").AddComponent<ButtonExtension>();
        joy.arrowRightBtn = new GameObject("Right").AddComponent<ButtonExtension>();
        joy.aBtn = new GameObject("A").AddComponent<ButtonExtension>();
        joy.bBtn = new GameObject("B").AddComponent<ButtonExtension>();
        input.myJoystickController = joy;
        new GameObject("AudioSEManager", typeof(AudioSource), typeof(AudioSEManager));
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        HotfixBridge.Handler = null;
        BattleRules.ClearFriendly();
        EngineLoop.Reset();
        try { Directory.Delete(Application.persistentDataPath, true); } catch (IOException) { }
    }

    void OnLog(string text, string stack, LogType type)
    {
        log.Add((text, type));
        if (text.StartsWith("[BattleMsg] ")) msgs.Add(text.Substring(12));
    }

    protected static ActorStat Hero { get { return SaveManager.GetSavePlayer().actors[0]; } }

    /// <summary>The hero rides tank t1 (野牛) with 大炮 in its main slot.</summary>
    protected static ItemInstance BoardTank(int sp)
    {
        var cannon = new ItemInstance { id = "dapao", num = 1, ammoNum = 8 };
        SaveManager.GetSavePlayer().tanks.Add(new TankStat { id = "t1", dipanId = "dipan_niu", sp = sp, holes = new[] { cannon } });
        Hero.tankId = "t1";
        return cannon;
    }

    /// <summary>Meets the enemy group, as an encounter does.</summary>
    protected static void Start(string group)
    {
        BattleParam.enemyGroupPrefab = Resources.Load<GameObject>("Prefab/EnemyGroup/" + group);
        BattleResult.MarkStart("test");
        SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
    }

    /// <summary>Plays until done() holds (meeting the dogs first when no battle runs): the menu option that choose()
    /// names (null = the first) is picked with Down and A, targets with A.</summary>
    protected void Play(Func<string> choose, Func<bool> done)
    {
        if (BattleManager.GetInstance() == null) Start("Dogs");
        Assert.True(EngineLoop.RunUntil(() =>
        {
            var menu = BattleMenuPanel.GetInstance();
            if (done() || menu == null) return done();
            if (menu.IsUIEnable(BattleTargetPanel.GetInstance().gameObject)) joy.aBtn.OnPointerClick();
            else if (menu.IsUIEnable(menu.gameObject))
            {
                string want = choose();
                int index = want == null ? 0 : menu.options.FindIndex(c => BattleMenuPanel.Label(c) == want);
                if (menu.cursor == index) joy.aBtn.OnPointerClick(); else joy.arrowDownBtn.OnPointerClick();
            }
            return false;
        }, 60000));
    }

    protected void PlayToEnd(Func<string> choose)
    {
        Play(choose, () => BattleResult.Ended && BattleManager.GetInstance() == null);
    }
}
