/*
 * Singleton that runs the overworld. The Start coroutine waits for the asset update, reads the
 * save, finds the map root named by locId, spawns the player prefab, and makes one sprite follower
 * for each party member after the first. While walking, the player control calls OnPlayerMove when
 * a step starts to shift the follower targets, SwitchPlayerMove each physics tick to walk
 * followers toward them, and OnPlayerMoveEnd to snap them in place. Leaving the tank moves the
 * actors' tankIds into a parked StopTankControl, and OnPressAOnStopTank puts them back. An
 * encounter picks a weighted enemy group, fills the static BattleParam fields and loads the battle
 * scene additively.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>大地图总控：按当前存档摆好地图、主角与队员，处理移动、传送、上下车与遇敌。</summary>
internal class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns null before any GameManager has awoken.
    /// </summary>
    static GameManager instance;
    public static GameManager GetInstance() { return instance; }

    /// <summary>当前操控的玩家（挂 PlayerContorlNew）</summary>
    public GameObject player;
    internal bool isPause;
    /// <summary>传送带带着走时为 true：行走图停在第 0 帧</summary>
    internal bool isFrozenStep;
    /// <summary>已载入地图的根物体（以地图 id 命名）</summary>
    internal GameObject gameSceneRoot;
    internal string activeGameSceneId;

    // 队员（存档 actors[1..]）跟在主角身后，各自走到前一位刚离开的格子
    readonly List<Transform> followers = new List<Transform>();
    /// <summary>
    /// Parallel to followers: index i holds the cell follower i is walking toward.
    /// </summary>
    readonly List<Vector3> followTargets = new List<Vector3>();
    float followMoveSpeed;

    void Awake()
    {
        instance = this;
    }

    /// <summary>按当前存档开局：载入存档所在的地图，主角（队首角色）站到存档位置，队员跟在身后。</summary>
    IEnumerator Start()
    {
        // player stays null until this yield finishes, because it is created below.
        yield return HunterRes.AssetService.RunUpdate(); // 热更资源先行；失败也继续，HotRes 退回 Resources
        SavePlayer save = SaveManager.GetSavePlayer();
        activeGameSceneId = save.locId;
        // Looks up the map root by name, so the loaded map object must be named with its location
        // id.
        gameSceneRoot = GameObject.Find(save.locId);

        Vector3 pos = new Vector3(save.posX, save.posY, 0);
        player = Instantiate(Resources.Load<GameObject>("Prefab/Player"));
        PlayerContorlNew control = player.GetComponent<PlayerContorlNew>();
        control.OnNewScene(pos);
        control.Init(save.actors[0]);
        control.InitOnNewGameSceneLoad(gameSceneRoot);
        // Followers walk at the same speed as the player.
        UpdateTeamFollowMoveSpeed(control.moveSpeed);
        for (int i = 1; i < save.actors.Count; i++)
        {
            ActorAppearance look = ActorSkinResolver.Of(save.actors[i].id);
            GameObject follower = new GameObject("Follower_" + save.actors[i].id);
            // Living actors show their first down-facing frame; an actor with hp 0 or below shows
            // the DeadWalk sprite.
            follower.AddComponent<SpriteRenderer>().sprite = save.actors[i].hp > 0 ? look.Down[0] : look.DeadWalk;
            follower.transform.position = pos;
            followers.Add(follower.transform);
            // Each follower starts stacked on the player with its target on the same spot, so it
            // stays put until the first step.
            followTargets.Add(pos);
        }
        // Movement is enabled only after the player and followers are in place.
        control.SwitchMoveable(true);
    }

    /// <summary>离开游戏时存档（联网时标脏推云）</summary>
    void OnApplicationQuit()
    {
        SaveManager.Save();
    }

    /// <summary>挂在同一物体上的挂机助手</summary>
    internal WorldAutoWalk AutoWalk { get { return GetComponent<WorldAutoWalk>(); } }

    /// <summary>旁白、菜单或传送界面盖在大地图上时，摇杆不归大地图</summary>
    internal bool WorldInputBlocked
    {
        // Any one of the three panels being active blocks input; a panel that is null counts as
        // not showing.
        get { return Showing(AsidePanel.GetInstance()) || Showing(MenuPanel.GetInstance()) || Showing(TeleportPanel.GetInstance()); }
    }

    static bool Showing(MonoBehaviour panel)
    {
        return panel != null && panel.gameObject.activeInHierarchy;
    }

    /// <summary>战斗场景（叠加载入）还在时为 true</summary>
    internal bool BattleSceneBusy()
    {
        return SceneManager.GetSceneByName(SceneID.Battle).isLoaded;
    }

    /// <summary>战车移动限制：乘着的每辆战车都要有没坏的引擎，否则这一步不许走</summary>
    internal bool CheckTankMoveLimit()
    {
        SavePlayer save = SaveManager.GetSavePlayer();
        foreach (ActorStat actor in save.actors)
        {
            if (string.IsNullOrEmpty(actor.tankId))
            {
                continue;
            }
            ItemInstance[] engine = save.GetTankStatById(actor.tankId).engine;
            // Only engine slot 0 is checked. A missing array, an empty array, a null slot or a
            // Broken engine all refuse the step. Actors on foot are skipped, so a party with no
            // tanks may always move.
            if (engine == null || engine.Length == 0 || engine[0] == null || engine[0].tankSituation == TankEquipSituation.Broken)
            {
                return false;
            }
        }
        return true;
    }

    internal void UpdateTeamFollowMoveSpeed(float speed)
    {
        followMoveSpeed = speed;
    }

    /// <summary>主角每个 FixedUpdate 报一次；走动中队员同速走向各自的格子</summary>
    internal void SwitchPlayerMove(bool moving)
    {
        if (!moving)
        {
            return;
        }
        for (int i = 0; i < followers.Count; i++)
        {
            // Called from FixedUpdate, where Time.deltaTime equals the fixed step. For example,
            // speed 4 with a 0.02 step moves 0.08 per call, and MoveTowards never overshoots the
            // target.
            followers[i].position = Vector3.MoveTowards(followers[i].position, followTargets[i], followMoveSpeed * Time.deltaTime);
        }
    }

    /// <summary>主角站定：队员也站到各自的格子上</summary>
    internal void OnPlayerMoveEnd()
    {
        for (int i = 0; i < followers.Count; i++)
        {
            // Snaps away any distance left after the last partial step.
            followers[i].position = followTargets[i];
        }
    }

    /// <summary>开始走一格时调用，from 是离开的位置：每位队员改走向前一位刚离开的格子</summary>
    internal void OnPlayerMove(Vector3 from)
    {
        // Chain shift: with targets [A, B] and from P, the list becomes [P, A]. Each follower
        // takes the previous one's old target, and the last old target is dropped.
        for (int i = 0; i < followTargets.Count; i++)
        {
            Vector3 own = followTargets[i];
            followTargets[i] = from;
            from = own;
        }
    }

    /// <summary>R 键：打开传送界面（关闭时才解除 isPause）</summary>
    internal void OnUseTankTeleport()
    {
        TeleportPanel.GetInstance().Open();
    }

    /// <summary>在停着的战车上按 A：下车时的乘员回到各自的战车，停车位收起</summary>
    internal void OnPressAOnStopTank(GameObject stepObj)
    {
        // riders and tankIds are parallel lists filled by DoAllActorDownTank, index for index.
        StopTankControl parked = stepObj.GetComponent<StopTankControl>();
        for (int i = 0; i < parked.riders.Count; i++)
        {
            parked.riders[i].tankId = parked.tankIds[i];
        }
        Destroy(stepObj);
        AudioSEManager.GetInstance().OnUpdownTank();
        // Refreshes the walk sprite, since the riding state has changed.
        player.GetComponent<PlayerContorlNew>().UpdateWalkImage();
    }

    /// <summary>全员下车：战车停在主角脚下（13 层停车位，按 A 再上车）</summary>
    internal void DoAllActorDownTank()
    {
        // The parking spot goes on layer 13 with a trigger collider, so it can be stepped on and
        // found by the A press without blocking movement.
        GameObject stop = new GameObject("StopTank");
        stop.layer = 13;
        // Parented under the map root.
        stop.transform.SetParent(gameSceneRoot.transform);
        stop.transform.position = player.transform.position;
        stop.AddComponent<BoxCollider2D>().isTrigger = true;
        StopTankControl parked = stop.AddComponent<StopTankControl>();
        foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
        {
            if (string.IsNullOrEmpty(actor.tankId))
            {
                continue;
            }
            // Each riding actor and its tank are recorded, then the actor's tankId is cleared to
            // put it on foot. If nobody rides, an empty StopTank is still created.
            parked.riders.Add(actor);
            parked.tankIds.Add(actor.tankId);
            actor.tankId = null;
        }
        AudioSEManager.GetInstance().OnUpdownTank();
        player.GetComponent<PlayerContorlNew>().UpdateWalkImage();
    }

    /// <summary>把推动的物体挪到 to</summary>
    internal void OnObjMove(GameObject obj, Vector3 to)
    {
        obj.transform.position = to;
    }

    /// <summary>
    /// 每走四格一次的结算。存档里的角色在大地图上没有状态（buff 只存在于战斗中），
    /// 所以这里没有要结算的东西。
    /// </summary>
    internal void OnTriggerZhongsuan()
    {
    }

    /// <summary>传送：主角与队员一起落到传送点的目的地</summary>
    internal void OnTP(TpsiteControl tp)
    {
        player.GetComponent<PlayerContorlNew>().OnNewScene(tp.targetPos);
        for (int i = 0; i < followers.Count; i++)
        {
            // Followers and their targets both jump to the destination, so the next step does not
            // pull them back.
            followers[i].position = tp.targetPos;
            followTargets[i] = tp.targetPos;
        }
    }

    /// <summary>玩家所在的遇敌区域；同一区域必须返回同一个对象（挂机按引用比较）</summary>
    internal AreaConfig GetAreaConfigNow()
    {
        return GetAreaConfigAt(player.transform.position);
    }

    /// <summary>position 处的遇敌区域（15 层上的 AreaConfig），没有为 null</summary>
    internal AreaConfig GetAreaConfigAt(Vector3 position)
    {
        // The mask 1 << 15 tests layer 15 only. When areas overlap, the first collider that has an
        // AreaConfig wins.
        foreach (Collider2D area in Physics2D.OverlapPointAll(position, 1 << 15))
        {
            AreaConfig config = area.GetComponent<AreaConfig>();
            if (config != null)
            {
                return config;
            }
        }
        return null;
    }

    /// <summary>
    /// 遇敌：按权重抽区域里的一种敌群（隐藏事件已达成的不算），填好 BattleParam，
    /// 记下进战前的位置，叠加载入战斗场景。
    /// </summary>
    internal void OnStepForEnemy(AreaConfig area)
    {
        // No eligible group means no battle starts.
        AreaEnemyConfig group = PickEnemyGroup(area);
        if (group == null)
        {
            return;
        }
        // The static BattleParam fields are all set before the additive scene load is requested.
        player.GetComponent<PlayerContorlNew>().UpdateBattleParam(activeGameSceneId);
        BattleParam.enemyGroupPrefab = group.enemyGroup;
        BattleParam.encounterEnemyGroup = group.enemyGroup;
        BattleParam.locId = activeGameSceneId;
        BattleParam.isBoss = false;
        BattleParam.banEscape = false;
        BattleParam.storySoloActorId = null;
        BattleResult.MarkStart(BattleRules.Tag);
        AutoWalk.NoteRandomEncounter();
        SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Weighted pick. Groups with a null prefab, weight 0 or below, or a hide event already at its
    /// configured value are skipped. With weights 3 and 1 the total is 4: rolls 0 to 2 choose the
    /// first group and roll 3 the second. With no candidates the total is 0, Random.Range(0, 0)
    /// returns 0, and the method returns null.
    /// </summary>
    static AreaEnemyConfig PickEnemyGroup(AreaConfig area)
    {
        SavePlayer save = SaveManager.GetSavePlayer();
        List<AreaEnemyConfig> candidates = new List<AreaEnemyConfig>();
        int total = 0;
        foreach (AreaEnemyConfig config in area.enemyGroupList)
        {
            if (config.enemyGroup == null || config.weight <= 0)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(config.hideEventId) && save.GetEventStat(config.hideEventId) == config.hideEventValue)
            {
                continue;
            }
            candidates.Add(config);
            total += config.weight;
        }
        int roll = Random.Range(0, total);
        foreach (AreaEnemyConfig config in candidates)
        {
            if (roll < config.weight)
            {
                return config;
            }
            roll -= config.weight;
        }
        return null;
    }
}
