/*
 * Marker for the battle canvas; Awake registers it as the static instance that GetInstance
 * returns.
 */
using UnityEngine;

/// <summary>战斗界面的画布</summary>
internal class BattleCanvasManager : MonoBehaviour
{
    static BattleCanvasManager instance;
    public static BattleCanvasManager GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }
}
