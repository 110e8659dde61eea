/*
 * Checks a step's target point for a human-only door. When anyone is riding a tank, the whole
 * party gets off instead of moving.
 */
using UnityEngine;

internal static class SoluChapterRuntime
{
    /// <summary>
    /// 只许人通过的门（HumanDoor 层）前：有人乘车就全员下车，并取消这一步（true）。
    /// </summary>
    internal static bool DismountBeforeHumanDoor(Vector3 target)
    {
        if (Physics2D.OverlapPoint(target, LayerMask.GetMask("HumanDoor")) == null)
        {
            return false;
        }
        if (SaveManager.GetSavePlayer().GetOnTankHumanNum() <= 0)
        {
            return false;
        }
        GameManager.GetInstance().DoAllActorDownTank();
        return true;
    }
}
