using System;
using UnityEngine;

/// <summary>大地图总控：当前玩家与地图、移动、遇敌、传送。</summary>
internal class GameManager : MonoBehaviour
{
    static GameManager instance;
    public static GameManager GetInstance() { return instance; }

    /// <summary>当前操控的玩家（挂 PlayerContorlNew）</summary>
    public GameObject player;
    internal bool isPause;
    /// <summary>传送带带着走时为 true：行走图停在第 0 帧</summary>
    internal bool isFrozenStep;
    /// <summary>已载入地图的根物体</summary>
    internal GameObject gameSceneRoot;
    internal string activeGameSceneId;

    void Awake()
    {
        instance = this;
    }

    /// <summary>挂在同一物体上的挂机助手</summary>
    internal WorldAutoWalk AutoWalk { get { return GetComponent<WorldAutoWalk>(); } }

    /// <summary>剧情播放 / 数据还原时不接受大地图输入</summary>
    internal bool WorldInputBlocked { get { throw new NotImplementedException(); } }

    /// <summary>战斗场景加载或进行中</summary>
    internal bool BattleSceneBusy()
    {
        throw new NotImplementedException();
    }

    /// <summary>false = 战车移动限制，这一步不许走</summary>
    internal bool CheckTankMoveLimit()
    {
        throw new NotImplementedException();
    }

    internal void UpdateTeamFollowMoveSpeed(float speed)
    {
        throw new NotImplementedException();
    }

    internal void SwitchPlayerMove(bool moving)
    {
        throw new NotImplementedException();
    }

    internal void OnPlayerMoveEnd()
    {
        throw new NotImplementedException();
    }

    /// <summary>开始走一格时调用，from 是离开的位置</summary>
    internal void OnPlayerMove(Vector3 from)
    {
        throw new NotImplementedException();
    }

    internal void OnUseTankTeleport()
    {
        throw new NotImplementedException();
    }

    internal void OnPressAOnStopTank(GameObject stepObj)
    {
        throw new NotImplementedException();
    }

    internal void DoAllActorDownTank()
    {
        throw new NotImplementedException();
    }

    /// <summary>把推动的物体挪到 to</summary>
    internal void OnObjMove(GameObject obj, Vector3 to)
    {
        throw new NotImplementedException();
    }

    internal void OnTriggerZhongsuan()
    {
        throw new NotImplementedException();
    }

    internal void OnTP(TpsiteControl tp)
    {
        throw new NotImplementedException();
    }

    /// <summary>玩家所在的遇敌区域；同一区域必须返回同一个对象（挂机按引用比较）</summary>
    internal AreaConfig GetAreaConfigNow()
    {
        throw new NotImplementedException();
    }

    /// <summary>position 处的遇敌区域；与 GetAreaConfigNow 对同一区域返回同一个对象</summary>
    internal AreaConfig GetAreaConfigAt(Vector3 position)
    {
        throw new NotImplementedException();
    }

    /// <summary>按区域开始一场随机遇敌</summary>
    internal void OnStepForEnemy(AreaConfig area)
    {
        throw new NotImplementedException();
    }
}
