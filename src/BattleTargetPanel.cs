using System;
using UnityEngine;

/// <summary>战斗目标选择</summary>
internal class BattleTargetPanel : MonoBehaviour
{
    static BattleTargetPanel instance;
    public static BattleTargetPanel GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }

    internal void ConfirmTarget()
    {
        throw new NotImplementedException();
    }
}
